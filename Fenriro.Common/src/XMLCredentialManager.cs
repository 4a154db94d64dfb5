/*
 * Keeps a list of network credentials (domain, network path, user name, password) and saves or
 * loads it as XML, either plain or DES-encrypted as a whole file. Two static key strings are
 * shared by every caller: Key2 is both the DES key and the IV for the file, while Key1 goes to
 * GeneralEncryption for single passwords. A caller fills Credentials with entries whose
 * PasswordEncrypted already holds EncryptPassword output, then calls EncryptAndSerialize.
 * DecryptAndDeserialize and DecryptPassword reverse this, so the keys must match those used when
 * writing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace Fenriro.Common
{
    /// <summary>
    /// These are process-wide values, so changing them affects every later save and load, and files
    /// written under earlier values can no longer be read.
    /// </summary>
    static public class XMLCredentialManagerKeys
    {
        public static string Key1
        {
            get { return key1; }
            set { key1 = value; }
        }

        /// <summary>
        /// Key2 is turned into bytes with ASCII, so it must give exactly 8 bytes, as DES requires;
        /// any other length makes the provider throw when the key is assigned.
        /// </summary>
        public static string Key2
        {
            get { return key2; }
            set { key2 = value; }
        }

        private static string key1 = "KEY1PHDR";
        private static string key2 = "KEY2PHDR";
    }

    [Serializable()]
    [XmlRoot("CredentialManager")]
    public class XMLCredentialManager
    {
        /// <summary>
        /// With XmlElement on a list, XmlSerializer writes each entry as its own Credentials
        /// element directly under the root, with no wrapping element.
        /// </summary>
        [XmlElement("Credentials")]
        public List<XMLCredentialManagerEntry> Credentials
        {
            get { return this.credentials; }
            set { this.credentials = value; }
        }

        [XmlIgnore()]
        private List<XMLCredentialManagerEntry> credentials = new List<XMLCredentialManagerEntry>();

        /// <summary>
        /// Writes the manager as plain XML, creating the parent directory first; Deserialize reads
        /// this format back.
        /// </summary>
        static void Serialize(XMLCredentialManager instance, string Path)
        {
            //Need to create the directory if it does not exist.
            string parentDir = System.IO.Path.GetDirectoryName(Path);
            
            if (!Directory.Exists(parentDir))
            {
                Directory.CreateDirectory(parentDir);
            }

            XmlSerializer mySerializer = new XmlSerializer(typeof(XMLCredentialManager));
            TextWriter mWriter = new StreamWriter(Path);
            mySerializer.Serialize(mWriter, instance);
            mWriter.Close();
        }

        /// <summary>
        /// Serializes straight into a CryptoStream over a file opened with FileMode.Create, so an
        /// existing file is overwritten and only ciphertext reaches disk.
        /// </summary>
        public static void EncryptAndSerialize(XMLCredentialManager instance, string Path)
        {
            //Need to create the directory if it does not exist.
            string parentDir = System.IO.Path.GetDirectoryName(Path);

            if (!Directory.Exists(parentDir))
            {
                Directory.CreateDirectory(parentDir);
            }

            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            // The same bytes serve as key and IV, so the same content always encrypts to the same
            // bytes; DecryptAndDeserialize must set both the same way.
            provider.Key = System.Text.Encoding.ASCII.GetBytes(XMLCredentialManagerKeys.Key2);
            provider.IV = System.Text.Encoding.ASCII.GetBytes(XMLCredentialManagerKeys.Key2);
            using (FileStream fs = File.Open(Path, System.IO.FileMode.Create))
            {
                using (CryptoStream stream = new CryptoStream(fs, provider.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    XmlSerializer mySerializer = new XmlSerializer(typeof(XMLCredentialManager));
                    mySerializer.Serialize(stream, instance);
                    // Closing the CryptoStream writes the final padded block before the file
                    // stream is disposed.
                    stream.Close();
                }
            }
        }

        static XMLCredentialManager Deserialize(string Path)
        {
            XMLCredentialManager result;
            XmlSerializer mySerializer = new XmlSerializer(typeof(XMLCredentialManager));
            TextReader mReader = new StreamReader(Path);
            result = (XMLCredentialManager) mySerializer.Deserialize(mReader);
            mReader.Close();

            return result;
        }

        /// <summary>
        /// Reverses EncryptAndSerialize; a different Key2 or a changed file shows up as a
        /// CryptographicException on padding or as an XML error from the serializer.
        /// </summary>
        public static XMLCredentialManager DecryptAndDeserialize(string Path)
        {
            XMLCredentialManager result;

            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            provider.Key = System.Text.Encoding.ASCII.GetBytes(XMLCredentialManagerKeys.Key2);
            provider.IV = System.Text.Encoding.ASCII.GetBytes(XMLCredentialManagerKeys.Key2);
            using (FileStream fs = File.Open(Path, System.IO.FileMode.Open))
            {
                using (CryptoStream stream = new CryptoStream(fs, provider.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    XmlSerializer mySerializer = new XmlSerializer(typeof(XMLCredentialManager));
                    result = (XMLCredentialManager)mySerializer.Deserialize(stream);
                    stream.Close();
                }
            }

            return result;
        }

    }

    [Serializable()]
    [XmlRoot("CredentialManagerEntry")]
    public class XMLCredentialManagerEntry
    {
        [XmlElement("Domain")]
        public string Domain
        {
            get { return this.domain; }
            set { this.domain = value; }
        }

        [XmlElement("NetworkPath")]
        public string NetworkPath
        {
            get { return this.networkPath; }
            set { this.networkPath = value; }
        }

        [XmlElement("UserName")]
        public string UserName
        {
            get { return this.userName; }
            set { this.userName = value; }
        }

        /// <summary>
        /// Serialized as Password and stores whatever string is assigned, so callers put
        /// EncryptPassword output here to keep each password encrypted inside the encrypted file.
        /// </summary>
        [XmlElement("Password")]
        public string PasswordEncrypted
        {
            get { return this.password; }
            set { this.password = value; }
        }

        /// <summary>
        /// Empty-string defaults make unset values serialize as empty elements, because
        /// XmlSerializer leaves out null strings.
        /// </summary>
        [XmlIgnore()]
        private string domain = "";
        [XmlIgnore()]
        private string networkPath = "";
        [XmlIgnore()]
        private string userName = "";
        [XmlIgnore()]
        private string password = "";

        /// <summary>
        /// Both helpers pass Key1 to GeneralEncryption, so a stored password can be recovered only
        /// while Key1 keeps the value it had when the password was encrypted.
        /// </summary>
        public static string EncryptPassword(string Password)
        {
            return Fenriro.Common.GeneralEncryption.Encrypt(Password, Fenriro.Common.XMLCredentialManagerKeys.Key1);
        }

        public static string DecryptPassword(string Password)
        {
            return Fenriro.Common.GeneralEncryption.Decrypt(Password, Fenriro.Common.XMLCredentialManagerKeys.Key1);
        }
    }
}
