/*
 * Decrypts Base64 text with Triple DES. The key is the ASCII bytes of Key, which must stay 16 or
 * 24 characters, the sizes TripleDES accepts. ECB uses no IV. Bad Base64 throws FormatException,
 * and a wrong key or damaged data usually fails the padding check with CryptographicException.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Selnotec.ERP.Common.Security
{
    /// <summary>
    /// 配置中连接字符串的 3DES 解密（ECB，PKCS7 填充，密文为 Base64）
    /// </summary>
    public static class DES
    {
        private const string Key = "Selnotec.ERP.ConnString!";

        /// <summary>
        /// 解密 Base64 密文，明文按 encoding 还原
        /// </summary>
        public static string Decrypt3DES(string cipherText, Encoding encoding)
        {
            using (TripleDES des = TripleDES.Create())
            {
                des.Key = Encoding.ASCII.GetBytes(Key);
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.PKCS7;
                byte[] cipher = Convert.FromBase64String(cipherText);
                return encoding.GetString(des.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
