/*
 * Decrypts one Base64 string with a key string whose ASCII bytes must form the eight-byte DES key,
 * so the key has to be exactly eight ASCII characters.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Selnotec.PMethod.SafeEncrypt
{
    /// <summary>
    /// DES 解密（CBC，以密钥为初始向量，PKCS7 填充，密文为 Base64，明文为 UTF-8）
    /// </summary>
    public static class DES
    {
        /// <summary>
        /// 用 8 个字符的密钥解密 Base64 密文
        /// </summary>
        public static string DesDecrypt(string cipherText, string key)
        {
            using (System.Security.Cryptography.DES des = System.Security.Cryptography.DES.Create())
            {
                // Non-ASCII characters turn into '?' bytes, and any length other than eight makes
                // the Key setter throw.
                byte[] keyBytes = Encoding.ASCII.GetBytes(key);
                des.Key = keyBytes;
                des.IV = keyBytes;
                des.Mode = CipherMode.CBC;
                des.Padding = PaddingMode.PKCS7;
                // Throws FormatException when the text is not valid Base64.
                byte[] cipher = Convert.FromBase64String(cipherText);
                // A wrong key mostly fails the padding check and throws CryptographicException.
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
