using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace eetw
{
    /// <summary>
    /// Encrypts the certificate password stored in eetw.config. The key is derived from the pass
    /// phrase with a random salt; salt and IV are kept in front of the cipher text, all in Base64.
    /// </summary>
    public static class Crypt
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        // This function encrypts the text with AES and returns salt, IV and cipher text as Base64
        public static string Encrypt(string text, string passPhrase)
        {
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(passPhrase, SaltSize, Iterations))
            using (Aes aes = Aes.Create())
            {
                aes.Key = key.GetBytes(32);
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    return Convert.ToBase64String(key.Salt.Concat(aes.IV).Concat(cipher).ToArray());
                }
            }
        }

        // This function reverses Encrypt: it reads salt and IV, derives the key and decrypts
        public static string Decrypt(string text, string passPhrase)
        {
            byte[] data = Convert.FromBase64String(text);
            byte[] salt = new byte[SaltSize];
            Array.Copy(data, salt, SaltSize);
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(passPhrase, salt, Iterations))
            using (Aes aes = Aes.Create())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, SaltSize, iv, 0, iv.Length);
                int start = SaltSize + iv.Length;
                using (ICryptoTransform decryptor = aes.CreateDecryptor(key.GetBytes(32), iv))
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, start, data.Length - start);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
