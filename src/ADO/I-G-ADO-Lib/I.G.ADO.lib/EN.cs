using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using System.Net.Mail;
using System.Data;
using System.Data.SqlClient;
using QuasaRa;

namespace QuasaRa
{
    /// <summary>
    /// Encrypts and decrypts strings with AES-256 in CBC mode, using a key hashed from
    /// Sql_Connection_.KEY. Stored values can be read back only while both directions keep the same
    /// key, iteration count and derivation order.
    /// </summary>
    public class EN
    {
        private static byte[] AES_Encrypt(byte[] bytesToBeEncrypted, byte[] passwordBytes)
        {
            try
            {
                byte[] encryptedBytes = null;
                byte[] saltBytes = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
                using (MemoryStream ms = new MemoryStream())
                {
                    using (RijndaelManaged AES = new RijndaelManaged())
                    {
                        AES.KeySize = 256;
                        AES.BlockSize = 128;

                        // Key and IV come from one derivation stream, in this order. The first 32
                        // bytes become the key and the next 16 the IV. Swapping these calls
                        // changes both and leaves existing ciphertext unreadable.
                        var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
                        AES.Key = key.GetBytes(AES.KeySize / 8);
                        AES.IV = key.GetBytes(AES.BlockSize / 8);

                        AES.Mode = CipherMode.CBC;

                        using (var cs = new CryptoStream(ms, AES.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
                            // Closing flushes the final padded block into ms, so ToArray must come
                            // after it. Padding rounds up to whole 16-byte blocks: 5 input bytes
                            // give 16, and 16 give 32.
                            cs.Close();
                        }
                        encryptedBytes = ms.ToArray();
                    }
                }
                return encryptedBytes;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static byte[] AES_Decrypt(byte[] bytesToBeDecrypted, byte[] passwordBytes)
        {
            try
            {
                byte[] decryptedBytes = null;
                byte[] saltBytes = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
                using (MemoryStream ms = new MemoryStream())
                {
                    using (RijndaelManaged AES = new RijndaelManaged())
                    {
                        AES.KeySize = 256;
                        AES.BlockSize = 128;

                        // This must mirror AES_Encrypt exactly, with the same 1000 iterations and
                        // the same key-then-IV order.
                        var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
                        AES.Key = key.GetBytes(AES.KeySize / 8);
                        AES.IV = key.GetBytes(AES.BlockSize / 8);

                        AES.Mode = CipherMode.CBC;

                        using (var cs = new CryptoStream(ms, AES.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
                            cs.Close();
                        }
                        decryptedBytes = ms.ToArray();
                    }
                }
                return decryptedBytes;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static string Encrypt(string input)
        {
            try
            {
                var bytesToBeEncrypted = Encoding.UTF8.GetBytes(input);

                var passwordBytes = Encoding.UTF8.GetBytes(Sql_Connection_.KEY);

                // Hash the password with SHA256
                passwordBytes = SHA256.Create().ComputeHash(passwordBytes);

                byte[] bytesEncrypted = AES_Encrypt(bytesToBeEncrypted, passwordBytes);

                return Convert.ToBase64String(bytesEncrypted);
            }
            catch
            {
                // Any failure, a null input included, surfaces only as this fixed message, and the
                // cause is not attached.
                throw new Exception("Resource Block Due To Security Purpose");
            }
        }

        public static string Decrypt(string input)
        {
            try
            {
                // Input must be Base64 text produced by Encrypt. Anything else, or a changed KEY,
                // ends in the fixed message below.
                var bytesToBeDecrypted = Convert.FromBase64String(input);


                var passwordBytes = Encoding.UTF8.GetBytes(Sql_Connection_.KEY);

                // Hash the password with SHA256
                passwordBytes = SHA256.Create().ComputeHash(passwordBytes);

                var bytesDecrypted = AES_Decrypt(bytesToBeDecrypted, passwordBytes);

                return Encoding.UTF8.GetString(bytesDecrypted);
            }
            catch
            {
                throw new Exception("Resource Block Due To Security Purpose");

            }

        }
    }
}
