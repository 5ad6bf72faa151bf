using System;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace Utils.Utilities
{
    /// <summary>
    /// Encrypts and decrypts text with a BouncyCastle block cipher. The key string can be any
    /// string: its SHA-256 hash is the cipher key. Cipher text travels as Base64.
    /// </summary>
    public class BCEngine
    {
        private readonly IBlockCipher blockCipher;
        private readonly Encoding encoding;
        private IBlockCipherPadding padding;

        public BCEngine(IBlockCipher blockCipher, Encoding encoding)
        {
            this.blockCipher = blockCipher;
            this.encoding = encoding;
        }

        /// <summary>null keeps the default padding (PKCS#7).</summary>
        public void SetPadding(IBlockCipherPadding padding)
        {
            this.padding = padding;
        }

        public string EncryptStr(string plain, string key)
        {
            return Convert.ToBase64String(Run(true, encoding.GetBytes(plain), key));
        }

        public string DecryptStr(string cipher, string key)
        {
            return encoding.GetString(Run(false, Convert.FromBase64String(cipher), key));
        }

        private byte[] Run(bool forEncryption, byte[] input, string key)
        {
            byte[] keyBytes;
            using (var sha = SHA256.Create()) keyBytes = sha.ComputeHash(encoding.GetBytes(key));
            var cipher = new PaddedBufferedBlockCipher(blockCipher, padding ?? new Pkcs7Padding());
            cipher.Init(forEncryption, new KeyParameter(keyBytes));
            return cipher.DoFinal(input);
        }
    }
}
