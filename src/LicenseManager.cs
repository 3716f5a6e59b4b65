/*
 * Reads an encrypted key=value license file from the config folder beside the application,
 * decrypts it with AES-256-CBC and caches the company, user, expiry and thread-count values in
 * static fields. Each public accessor calls LoadLicense first, so the first call to any of them
 * does the file work and later calls return the cached values. A missing or undecryptable file
 * yields fallback values with an expiry in 2000, so isEffective returns false. EncryptLicense uses
 * the same key and IV as the decryptor and produces the text such a file holds.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace key
{
    public class LicenseManager
    {
        /// <summary>
        /// The AES key is the SHA-256 hash of this string's UTF-8 bytes, giving the 32 bytes
        /// AES-256 needs, so any change makes existing license files undecryptable.
        /// </summary>
        private static readonly string MASTER_KEY = "YOUR_MASTER_KEY_HERE";

        private static string _cachedCompany;
        private static string _cachedUser;
        private static string _cachedExpiry;
        private static string _cachedThread;
        /// <summary>
        /// Once set, LoadLicense returns at once, and the cached fields are never reread for the
        /// rest of the process.
        /// </summary>
        private static bool _licenseLoaded = false;

        // 内部加载授权（只解密一次）
        private static void LoadLicense()
        {
            if (_licenseLoaded) return;

            string runtimeDir = AppDomain.CurrentDomain.BaseDirectory;
            string licensePath = Path.Combine(runtimeDir, "config", "license.dat");

            // A missing file gets the same fallback values as one that fails to decrypt, differing
            // only in the company and user text.
            if (!File.Exists(licensePath))
            {
                _cachedCompany = "未授权";
                _cachedUser = "未授权";
                _cachedExpiry = "2000-01-01 00:00:00";
                _cachedThread = "1";
                _licenseLoaded = true;
                return;
            }

            try
            {
                string encryptedText = File.ReadAllText(licensePath);
                string plainText = DecryptLicense(encryptedText);
                ParseLicense(plainText);
            }
            catch
            {
                _cachedCompany = "许可证损坏";
                _cachedUser = "许可证损坏";
                _cachedExpiry = "2000-01-01 00:00:00";
                _cachedThread = "1";
            }
            finally
            {
                // Set even after an exception, so a broken file is read only once and its fallback
                // values stay cached.
                _licenseLoaded = true;
            }
        }

        // 解析授权内容
        private static void ParseLicense(string plain)
        {
            // Resetting first means any key absent from the decrypted text keeps its fallback
            // rather than an earlier value.
            _cachedCompany = "未授权";
            _cachedUser = "未授权";
            _cachedExpiry = "2000-01-01 00:00:00";
            _cachedThread = "1";

            // Splitting on both CR and LF with empty entries dropped handles CRLF and LF line
            // endings alike.
            string[] lines = plain.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                int idx = line.IndexOf('=');
                if (idx < 0) continue;

                // Only the first '=' splits, so "ThreadCount = 8" gives key "ThreadCount" and
                // value "8", and a value may itself contain '='; unknown keys are ignored and a
                // repeated key keeps its last value.
                string k = line.Substring(0, idx).Trim();
                string v = line.Substring(idx + 1).Trim();

                switch (k)
                {
                    case "Company": _cachedCompany = v; break;
                    case "User": _cachedUser = v; break;
                    case "ExpiryDate": _cachedExpiry = v; break;
                    case "ThreadCount": _cachedThread = v; break;
                }
            }
        }

        // 解密
        private static string DecryptLicense(string encryptedBase64)
        {
            byte[] encryptedBytes = Convert.FromBase64String(encryptedBase64);

            byte[] key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(MASTER_KEY));
            byte[] iv = new byte[16];
            byte[] ivSalt = Encoding.UTF8.GetBytes("LICENSE_IV_SALT!");
            // The salt string is exactly 16 ASCII bytes, so the modulo leaves i unchanged and the
            // IV equals those bytes.
            for (int i = 0; i < 16; i++)
            {
                iv[i] = ivSalt[i % ivSalt.Length];
            }

            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using (MemoryStream ms = new MemoryStream(encryptedBytes))
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (StreamReader sr = new StreamReader(cs, Encoding.UTF8))
                {
                    // A wrong key or bad padding throws here or in FromBase64String, which
                    // LoadLicense catches.
                    return sr.ReadToEnd();
                }
            }
        }

        // AES-256 加密
        public static string EncryptLicense(string plainText)
        {
            byte[] key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(MASTER_KEY));
            byte[] iv = new byte[16];
            byte[] ivSalt = Encoding.UTF8.GetBytes("LICENSE_IV_SALT!");
            for (int i = 0; i < 16; i++)
            {
                iv[i] = ivSalt[i % ivSalt.Length];
            }

            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    using (StreamWriter sw = new StreamWriter(cs, Encoding.UTF8))
                    {
                        sw.Write(plainText);
                    }
                    // ToArray is called after the CryptoStream is disposed, because disposal
                    // writes the final padded block into the MemoryStream.
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        // 给外部调用 获取用户
        public static string User()
        {
            LoadLicense();
            return _cachedUser;
        }

        // 给外部调用 获取公司
        public static string Company()
        {
            LoadLicense();
            return _cachedCompany;
        }

        // 给外部调用 获取线程
        public static int Thread()
        {
            LoadLicense();
            int t;
            // A value such as "0", "-3" or "abc" falls back to 1, so callers always get at least
            // one thread.
            if (!int.TryParse(_cachedThread, out t) || t <= 0) return 1;
            return t;
        }

        // 给外部调用 授权是否有效
        public static bool isEffective()
        {
            LoadLicense();
            DateTime exp;
            if (!DateTime.TryParse(_cachedExpiry, out exp)) return false;
            // The expiry must be strictly later than the local clock; the parse uses the current
            // culture, and an unparsable date counts as expired.
            return DateTime.Compare(exp, DateTime.Now) > 0;
        }
        /// <summary>
        /// Returns the raw master string, not the hashed key that AES actually uses.
        /// </summary>
        public static string GetAESKey()
        {
            return MASTER_KEY;
        }

    }
}
