// Stand-in for the maker's encryption library, which can't be had here. It decrypts what
// ms.xml holds: Base64 text, TripleDES (ECB, PKCS7) with a key made from the phrase below.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Melmeza.MiracleService.Encrypt
{
    public static class MS_Encrypt
    {
        private const string strKeyPhrase = "ImportCustomReport stand-in key phrase";

        public static string Decrypt(string cipherText, bool useHashing)
        {
            byte[] arrCipher = Convert.FromBase64String(cipherText);
            byte[] arrKey = Encoding.UTF8.GetBytes(strKeyPhrase);
            if (useHashing)
            {
                using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
                {
                    arrKey = md5.ComputeHash(arrKey);
                }
            }
            else
            {
                Array.Resize(ref arrKey, 24);
            }

            using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
            {
                tdes.Key = arrKey;
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;
                byte[] arrPlain = tdes.CreateDecryptor().TransformFinalBlock(arrCipher, 0, arrCipher.Length);
                return Encoding.UTF8.GetString(arrPlain);
            }
        }
    }
}
