/*
 * Keeps one user ID and password per host in memory and mirrors them into three parallel string
 * collections in the application settings, with each value DES-encrypted and Base64-encoded. The
 * single instance loads and decrypts the stored entries on first access. SetCredInfo and
 * RemoveCred change the in-memory list and then rewrite all three collections from it and save,
 * while GetCredInfo only reads the list. Entries are keyed by the Host part of a URL, so two feeds
 * on the same host with different paths, schemes or ports share one entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace Evvinor.Plugin.Podcaster.Util
{
    public class CredManager
    {
        /// <summary>
        /// One stored login; fields stay plain text in memory and are encrypted only when written
        /// to settings.
        /// </summary>
        public class CredInfo
        {
            public string Host;
            public string UserID;
            public string UserPW;
        }

        static private CredManager _instance = null;
        /// <summary>
        /// Created lazily on first read, which is also when the constructor loads the settings.
        /// </summary>
        static public CredManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CredManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// After every save, position i in this list matches position i in each of the three
        /// settings collections.
        /// </summary>
        private static List<CredInfo> _credInfos = new List<CredInfo>();
        /// <summary>
        /// Its ASCII bytes serve as both the DES key and the IV in EncriptString and DecriptString,
        /// so entries saved under one value cannot be read back as intended under another.
        /// </summary>
        private string _key = "CHANGEME";

        private CredManager()
        {
            // All three collections must exist. The loop is driven by CredURLs.Count and expects
            // the ID and password collections to hold at least as many items, with index i in each
            // describing the same host.
            if (Properties.Settings.Default.CredURLs != null && Properties.Settings.Default.CredUserIDs != null && Properties.Settings.Default.CredUserPWDs != null)
            {
                for (int i = 0; i < Properties.Settings.Default.CredURLs.Count; i++)
                {
                    _credInfos.Add(new CredInfo()
                    {
                        Host = DecriptString(Properties.Settings.Default.CredURLs[i]),
                        UserID = DecriptString( Properties.Settings.Default.CredUserIDs[i]),
                        UserPW = DecriptString(Properties.Settings.Default.CredUserPWDs[i])
                    });
                }
            }
            else
            {
                // If any collection is missing, all three are replaced with empty ones and saved,
                // so a partly present store starts over empty.
                Properties.Settings.Default.CredURLs = new System.Collections.Specialized.StringCollection();
                Properties.Settings.Default.CredUserIDs = new System.Collections.Specialized.StringCollection();
                Properties.Settings.Default.CredUserPWDs = new System.Collections.Specialized.StringCollection();
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Overwrites the ID and password of every entry whose host matches, or appends a new
        /// entry, then rewrites the whole store. An unparsable URL makes the Uri constructor throw
        /// before anything changes.
        /// </summary>
        public void SetCredInfo(string URL, string userID, string userPWD)
        {
            Uri inputPath = new Uri(URL);
            string host = inputPath.Host;
 
            bool exist = false;

            foreach (CredInfo info in _credInfos)
            {
                if (info.Host == host)
                {
                    exist = true;
                    info.UserID = userID;
                    info.UserPW = userPWD;
                }
            }

            if (exist == false)
                _credInfos.Add(new CredInfo() { Host = host, UserID = userID, UserPW = userPWD });

            // Save Changed Information
            Properties.Settings.Default.CredURLs.Clear();
            Properties.Settings.Default.CredUserIDs.Clear();
            Properties.Settings.Default.CredUserPWDs.Clear();

            // Each field is encrypted separately, so the three collections stay the same length
            // and index-aligned; a field that fails to encrypt is stored as an empty string.
            foreach (CredInfo info in _credInfos)
            {
                Properties.Settings.Default.CredURLs.Add(EncriptString(info.Host));
                Properties.Settings.Default.CredUserIDs.Add(EncriptString(info.UserID));
                Properties.Settings.Default.CredUserPWDs.Add(EncriptString(info.UserPW));
            }

            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Returns the list's own CredInfo object, so changes a caller makes to it alter the cached
        /// entry, though not the saved settings until the next save. A malformed URL or a host with
        /// no entry yields null.
        /// </summary>
        public CredInfo GetCredInfo(string URL)
        {
            try
            {
                Uri inputPath = new Uri(URL);
                string host = inputPath.Host;
                // check list
                foreach (CredInfo info in _credInfos)
                {
                    if (info.Host == host)
                    {
                        return info;
                    }
                }
            }
            catch
            { }
            
            return null;
        }

        public void RemoveCred(string URL)
        {
            string host = string.Empty;
            // A URL that cannot be parsed removes nothing and saves nothing.
            try { host = new Uri(URL).Host; }
            catch{ return; }

            CredInfo target = null;
            // check list
            foreach (CredInfo info in _credInfos)
            {
                // Keeps the last match; SetCredInfo keeps one entry per host, so there is normally
                // only one.
                if (info.Host == host)
                {
                    target = info;
                }
            }

            // Settings are rewritten only when an entry was actually removed.
            if (target != null)
            {
                _credInfos.Remove(target);

                // Save Changed Information
                Properties.Settings.Default.CredURLs.Clear();
                Properties.Settings.Default.CredUserIDs.Clear();
                Properties.Settings.Default.CredUserPWDs.Clear();

                foreach (CredInfo info in _credInfos)
                {
                    Properties.Settings.Default.CredURLs.Add(EncriptString(info.Host));
                    Properties.Settings.Default.CredUserIDs.Add(EncriptString(info.UserID));
                    Properties.Settings.Default.CredUserPWDs.Add(EncriptString(info.UserPW));
                }

                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Null or empty input maps to an empty string, so null fields persist as empty. For
        /// example, a 3-byte UTF-8 value is padded to one 8-byte DES block, which Base64 turns into
        /// 12 characters.
        /// </summary>
        private string EncriptString(string inputString)
        {
            if (string.IsNullOrEmpty(inputString))
                return string.Empty;

            string encrypt = string.Empty;
            try
            {
                // The same bytes are passed as key and IV; DecriptString must use the same pair.
                byte[] key = ASCIIEncoding.ASCII.GetBytes(_key);

                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream encStream = new CryptoStream(ms, des.CreateEncryptor(key, key), CryptoStreamMode.Write))
                        {
                            using (StreamWriter sw = new StreamWriter(encStream))
                            {
                                sw.Write(inputString);
                                sw.Flush();
                                // FlushFinalBlock writes the padded last block into ms; reading ms
                                // before this would miss it.
                                encStream.FlushFinalBlock();
                                sw.Flush();
                                // GetBuffer returns the whole underlying array, which can be
                                // longer than the data written, so the length is bounded by
                                // ms.Length.
                                encrypt = System.Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
                            }
                        }
                    }
                }
            }
            catch (Exception)  { }

            // Any failure, such as key bytes DES does not accept, leaves encrypt empty instead of
            // throwing.
            return encrypt;
        }

        /// <summary>
        /// Reverses EncriptString: it Base64-decodes the input, decrypts with the same key and IV,
        /// and reads the text. Empty input, invalid Base64 or a decryption error all return an
        /// empty string.
        /// </summary>
        private string DecriptString(string inputString)
        {
            if (string.IsNullOrEmpty(inputString))
                return string.Empty;

            string Decrypt=string.Empty;

            try
            {
                byte[] key = ASCIIEncoding.ASCII.GetBytes(_key);
                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                {
                    using (MemoryStream msDec = new MemoryStream(System.Convert.FromBase64String(inputString)))
                    {
                        using (CryptoStream decStream = new CryptoStream(msDec, des.CreateDecryptor(key, key), CryptoStreamMode.Read))
                        {
                            using (StreamReader sr = new StreamReader(decStream))
                            {
                                Decrypt = sr.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            return Decrypt;
        }

    }
}
