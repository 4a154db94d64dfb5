/*
 * Holds the license state for the whole process in static fields and checks a license string,
 * filling that state from it. VerifyLicenseKey clears every field first, then takes one of two
 * paths, chosen by brand code. One path checks a 20-character hex key with GetCheckSum and
 * GetKeyByte. The other checks an RSA-signed Base64 payload whose pipe-separated fields fill in
 * the key, dates and sponsor details. Verified becomes true only when every check passes, and a
 * failed call can leave some fields filled while Verified stays false.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Management;


namespace Fenriro.Common
    {
    public static class Licensing

    {
        #region PROPERTIES...

        /// <summary>
        /// Reset to false at the start of every VerifyLicenseKey call and set to true only on its
        /// success paths, so a failed re-check revokes an earlier success.
        /// </summary>
        private static bool verified = false;
        public static bool Verified
        {
            get
            {
                return verified;
            }
            set
            {
                verified = value;
            }
        }

        /// <summary>
        /// In the hex path this holds the input with dashes removed and trimmed. In the signed path
        /// it holds the first payload field, which IsBlackListed then checks.
        /// </summary>
        private static string licenseKey = "";
        public static string LicenseKey
        {
            get
            {
                return licenseKey;
            }
            set
            {
                licenseKey = value;
            }
        }



        private static string sponserText = "";
        public static string SponserText
        {
            get
            {
                return sponserText;
            }
            set
            {
                sponserText = value;
            }
        }


        private static string sponserURL = "";
        public static string SponserURL
        {
            get
            {
                return sponserURL;
            }
            set
            {
                sponserURL = value;
            }
        }

        private static string sponsorLogo = "";
        /// <summary>
        /// Reading returns the resolved path from ResolvedSponsorLogoPath, not the raw value set
        /// here, so a read after a write can differ from what was written.
        /// </summary>
        public static string SponsorLogo
        {
			get
			{
				return ResolvedSponsorLogoPath;
			}
            set
            {
                sponsorLogo = value;
            }
        }

		/// <summary>
		/// Takes the text after the last "/" of the stored value, so "a/b/logo.png" gives
		/// "logo.png". When there is no "/", LastIndexOf returns -1 and the whole string is kept.
		/// If that file exists in the logos folder under the master path, its full path is
		/// returned. Otherwise, or on any exception, the raw stored value is returned. This getter
		/// creates the logos folder if it is missing.
		/// </summary>
		private static string ResolvedSponsorLogoPath
		{
			get
			{
				string s = sponsorLogo;

                // An empty value returns at once, so an unset logo never touches the disk.
                if (s == "")
					return "";

				
				try
				{
					s = s.Substring(s.LastIndexOf("/") + 1, s.Length - s.LastIndexOf("/") - 1);

                    string logosDirPath = XMLMasterFile.GetMasterPath() + "\\" + Properties.FileNames.Default.LOGOS_DIR;

                    if (!Directory.Exists(logosDirPath))
                        Directory.CreateDirectory(logosDirPath);

                    if (File.Exists(logosDirPath + "\\" + s))
						return logosDirPath + "\\" + s;
				}
				catch
				{
				}

				return sponsorLogo;
			}
		}


        private static DateTime? validTill = null;
        public static DateTime? ValidTill
        {
            get
            {
                return validTill;
            }
            set
            {
                validTill = value;
            }
        }


        /// <summary>
        /// Filled only by the signed path, and the only date compared against today; validTill is
        /// stored but never checked here.
        /// </summary>
        private static DateTime? expiryDate = null;
        public static DateTime? ExpiryDate
        {
            get
            {
                return expiryDate;
            }
            set
            {
                expiryDate = value;
            }
        }




        #endregion


        /// <summary>
        /// Message is always assigned, and stays empty only on success. Every failure except expiry
        /// and blacklisting uses the same generic wording, so input errors are not told apart.
        /// </summary>
        public static bool VerifyLicenseKey(string SignedLicenseKey, out string Message)
        {
            Message = "";
            if (ProductBrandManager.BrandCode == "LORMEREL")
            {
                try
                {
                    verified = false;

                    licenseKey = "";
                    sponserText = "";
                    sponserURL = "";
                    sponsorLogo = "";

                    validTill = null;
                    expiryDate = null;

                    // Dashes are removed before the length check, so a grouped key like
                    // "XXXX-XXXX-..." is accepted if 20 characters remain.
                    licenseKey = SignedLicenseKey.Replace("-", "");
                    licenseKey = licenseKey.Trim();

                    if (licenseKey.Length != 20)
                    {
                        Message = "It appears that your License Key is invalid.  Please ensure that it has been entered correctly.";
                        return false;
                    }

                    //Split all key values...
                    string G = licenseKey.Substring(0, 16);
                    // The first 8 characters are read as a hex seed. Positions 8, 11, 12 and 14
                    // hold check digits derived from that seed, and the last 4 characters are a
                    // checksum of the first 16.
                    string K = licenseKey.Substring(0, 8);

                    string A = licenseKey.Substring(8, 1);
                    string Na = licenseKey.Substring(9, 1);
                    string Nb = licenseKey.Substring(10, 1);
                    string B = licenseKey.Substring(11, 1);
                    string C = licenseKey.Substring(12, 1);
                    string Nc = licenseKey.Substring(13, 1);
                    string D = licenseKey.Substring(14, 1);
                    string Nd = licenseKey.Substring(15, 1);
                    string S = licenseKey.Substring(16, 4);

                    //First, ensure that Key has been entered correctly...
                    if (Licensing.GetCheckSum(G) != S)
                    {
                        Message = "It appears that your License Key is invalid.  Please ensure that it has been entered correctly.";
                        return false;
                    }


                    bool keyValid = true;

                    // Eight hex digits are at most 0xFFFFFFFF, so the seed fits in a long and is
                    // never negative. Non-hex text throws and falls to the catch below.
                    long a4 = Convert.ToInt64(K, 16);

                    // Each check digit uses its own argument set. All four are compared before
                    // failing, so the result does not show which digit was wrong.
                    if (A != GetKeyByte(a4, 125, 10, 3, 324, 23, 676, 23, -10, 234, 775))
                        keyValid = false;

                    if (B != GetKeyByte(a4, 787, 0, 23, 54, -192, 994, 32, 10, 33, 40))
                        keyValid = false;

                    if (C != GetKeyByte(a4, 243, 2434, 100, -102, 992, -1000, 5, 2, 123, -87))
                        keyValid = false;

                    if (D != GetKeyByte(a4, 3, 45, -2, 0, 54, 0, 99, 78, -35, 665))
                        keyValid = false;

                    if (keyValid == false)
                    {
                        Message = "It appears that your License Key is invalid.  Please ensure that it has been entered correctly.";
                        return false;
                    }


                    verified = true;
                    return true;
                }
                catch
                {
                    Message = "It appears that your License Key is invalid.  Please ensure that it has been entered correctly.";
                    return false;
                }
            }

            string ProductPublicKey = ProductBrandManager.ProductPublicKey;

            #region NEW CODE...
            try
            {
                verified = false;

                licenseKey = "";
                sponserText = "";
                sponserURL = "";
                sponsorLogo = "";

                validTill = null;
                expiryDate = null;

                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                RSA.KeySize = 1024;
                // The public key comes from the brand manager as an XML string; a malformed string
                // throws into the catch.
                RSA.FromXmlString(ProductPublicKey);

                // The first 172 characters are the Base64 form of a 128-byte signature, the size a
                // 1024-bit key produces. The check uses <= so a key with no payload after it is
                // rejected.
                if (SignedLicenseKey.Length <= 172)
                {
                    Message = "It appears that your License Key is invalid.  Please ensure that it has been entered correctly.";
                    return false;
                } 

                string signature = SignedLicenseKey.Substring(0, 172);
                string licenseData = SignedLicenseKey.Substring(172);

                byte[] signatureBytes = Convert.FromBase64String(signature);
                byte[] licenseDataBytes = Convert.FromBase64String(licenseData);

                // The signature is checked over the decoded payload bytes with SHA-1, so any
                // changed payload character fails here.
                if (!RSA.VerifyData(licenseDataBytes, new SHA1CryptoServiceProvider(), signatureBytes))
                {
                    Message = "It appears that your License Key is invalid.  Please ensure that it has been entered correctly.";
                    return false;
                }

                string decryptedString = Encoding.ASCII.GetString(licenseDataBytes);

                // Expected layout is key|validTill|expiry|sponsorText|sponsorURL|sponsorLogo.
                // Extra fields are ignored, and fewer than six are rejected.
                string[] items = decryptedString.Split(new string[] { "|" }, StringSplitOptions.None);

                if (items.Length < 6)
                {
                    Message = "It appears that your License Key is invalid.  Please ensure that it has been entered correctly.";
                    return false;
                }

                licenseKey = items[0];

                DateTime dt;

                // Dates must match yyyy-MM-dd exactly. A field that does not parse leaves the date
                // null instead of failing, which for the expiry means no expiry is enforced.
                if (DateTime.TryParseExact(items[1], "yyyy-MM-dd", new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.None, out dt))
                    validTill = dt;

                if (DateTime.TryParseExact(items[2], "yyyy-MM-dd", new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.None, out dt))
                    expiryDate = dt;

                sponserText = items[3];
                sponserURL = items[4];
                sponsorLogo = items[5];


                if (expiryDate != null)
                {
                    // A strict less-than against today means a key whose expiry is today still
                    // passes.
                    if (expiryDate.Value < DateTime.Today)
                    {
                        Message = "This License Key expired on " + expiryDate.Value.ToShortDateString() + ". Please purchase a new License Key.";
                        return false;
                    }
                }


                // The blacklist runs after the expiry check, so an expired blacklisted key reports
                // expiry.
                if (IsBlackListed(licenseKey))
                {
                    Message = "This License Key has been black listed. This may occur if it has been activated by multiple users.  Please contact " + ProductBrandManager.SupportEmail + " for a new License Key.";
                    return false;
                }
            }
            catch
            {
                Message = "It appears that your License Key is invalid.  Please ensure that it has been entered correctly.";
                return false;
            }

            verified = true;
            return true;
            #endregion
        }


        /// <summary>
        /// Matching is exact and case-sensitive against a fixed list; a null key matches no case
        /// and returns false.
        /// </summary>
        public static bool IsBlackListed(string LicenseKey)
        {
            switch (LicenseKey)
            {
                case "00000001":
                case "INVALID":
                    return true;

                default:
                    return false;
            }
        }


        public static string GetKeyByte(long seed, int a, int b, int c, int d, int e, int f, int g, int h, int i, int j)
        {
            // Zero arguments are swapped for fixed defaults so the divisions by d, h and i below
            // never divide by zero.
            if (a == 0) a = 1;
            if (b == 0) b = 1;
            if (c == 0) c = 1;
            if (d == 0) d = 5;
            if (e == 0) e = 1;
            if (f == 0) f = 100;
            if (g == 0) g = 1;
            if (h == 0) h = 2;
            if (i == 0) i = 1;
            if (j == 0) j = 1;

            long pos = 0;
            // The seed's parity picks one branch, and divisibility by 10 (even seeds) or 9 (odd
            // seeds) picks a sub-branch. Each branch folds the arguments and seed in with integer
            // arithmetic.
            if (seed % 2 == 0)
            {
                pos = pos + seed + f;
                pos = pos + ((g * h) + seed);
                if (seed % 10 == 0)
                {
                    pos = pos - seed - d;
                    pos = pos + ((seed / h) * b);
                }
                else
                {
                    pos = pos + h + seed;
                    pos = (pos * b) - seed - f + j;
                }
                pos = pos + (seed / d) + (f / d);
            }
            else
            {
                pos = pos + ((a + seed) / i);
                if (seed % 9 == 0)
                {
                    pos = pos + ((h % 2) + seed);
                    pos = pos + ((i * j) + seed);
                    pos = pos - ((f * seed) / d);
                }
                else
                {
                    pos = pos + e + seed;
                    pos = pos - (g / h) - seed;
                }
                pos = pos + ((i) - seed);
                pos = pos + ((d) * (a - seed));
            }

            // Only the last upper-case hex digit is returned. For a negative pos, ToString("X")
            // gives the two's-complement form, so the digit is still pos's low four bits.
            string S = pos.ToString("X");
            string key = S.Substring(S.Length - 1, 1);

            return key;
        }


        /// <summary>
        /// Two running sums in the style of Fletcher's checksum, packed into four upper-case hex
        /// digits. For "A" (65): s2 = 175+65 = 240, and s1 = 86+240 = 326, reduced to 71. That
        /// gives (71&lt;&lt;8)+240 = 0x47F0, or "47F0". An empty string returns "56AF".
        /// </summary>
        public static string GetCheckSum(string s)
        {
            int s1 = 86;
            int s2 = 175;

            if (s.Length > 0)
            {
                for (int i = 0; i < s.Length; i++)
                {
                    s2 = s2 + s[i];

                    // A single subtraction of 255 keeps each sum within range, since each step
                    // adds at most one character code.
                    if (s2 > 255)
                        s2 = s2 - 255;

                    s1 = s1 + s2;

                    if (s1 > 255)
                        s1 = s1 - 255;
                }
            }

            int chksum = (s1 << 8) + s2;

            return chksum.ToString("X4");
        }

    }
}
