/*
 * Both public methods pass straight to Transform. It streams the whole input file through a
 * CryptoStream built on the SymmetricAlgorithm from GeneralEncryption.CreateAlgorithm(Key) and
 * writes the result to the output file. Any exception is caught and reported as true.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Fenriro.Common
{
    /// <summary>
    /// Encrypts and decrypts whole files with GeneralEncryption's cipher. As the callers expect,
    /// each returns false when it succeeded and true when it failed.
    /// </summary>
    public static class WhCryptFile
    {
        public static bool EncryptFile(string InputFile, string OutputFile, string Key)
        {
            return Transform(InputFile, OutputFile, Key, true);
        }

        public static bool DecryptFile(string InputFile, string OutputFile, string Key)
        {
            return Transform(InputFile, OutputFile, Key, false);
        }

        private static bool Transform(string InputFile, string OutputFile, string Key, bool Encrypting)
        {
            try
            {
                // The usings unwind in reverse, so the CryptoStream is disposed first and flushes
                // its final block into output before output closes. File.Create truncates an
                // existing output at once, so a failure midway leaves it partial.
                using (SymmetricAlgorithm algorithm = GeneralEncryption.CreateAlgorithm(Key))
                using (FileStream input = File.OpenRead(InputFile))
                using (FileStream output = File.Create(OutputFile))
                using (CryptoStream crypto = new CryptoStream(output, Encrypting ? algorithm.CreateEncryptor() : algorithm.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    input.CopyTo(crypto);
                }
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }
    }
}
