/*
 * Encrypts and decrypts strings symmetrically. A 32-byte key is derived from a password with
 * PasswordDeriveBytes, using the fixed salt, SHA1 and iteration count held in the static fields.
 * Rijndael then runs in CBC mode with a 128-bit block and a fixed IV. Ciphertext travels as
 * Base64. Decrypt reverses each step and reports any failure as an empty string. The one-argument
 * overloads supply GetAppKey as the password. CreateSalt is independent and produces random Base64
 * text.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace PtUtility
{
    public class CryptoFunc
    {
        /// <summary>
        /// The private constructor blocks instantiation, since every member is static.
        /// </summary>
        private CryptoFunc()
        {
        }

        public static string Encrypt(string plainText)
        {
            return Encrypt(plainText, GetAppKey());
        }

        public static string Encrypt(string plainText, string password)
        {
            //convert to bytes
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(_initVector);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(_saltValue);
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            //generate password
            PasswordDeriveBytes pwd = new PasswordDeriveBytes(password, saltValueBytes, _hashAlgorithm, _passwordIterations);
            // _keySize is in bits, so 256 / 8 = 32 key bytes.
            byte[] key = pwd.GetBytes(_keySize / 8);

            //create RijndaelManaged object
            SymmetricAlgorithm symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            // The IV below must match this 16-byte block size, so CreateEncryptor and
            // CreateDecryptor reject an IV string whose ASCII bytes are not 16 long.
            symmetricKey.BlockSize = 128;

            //create encryptor and initialize
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(key, initVectorBytes);

            //create stream
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

            //write
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // Writes the final padded block; without this call, a trailing partial block would
            // never reach memoryStream.
            cryptoStream.FlushFinalBlock();

            //get encrypted text
            byte[] cipherTextBytes = memoryStream.ToArray();
            // ToArray is taken before closing, and MemoryStream.ToArray still works after Close.
            memoryStream.Close();
            cryptoStream.Close();

            string cipherText = Convert.ToBase64String(cipherTextBytes);
            return cipherText;
        }

        public static string Decrypt(string cipherText)
        {
            return Decrypt(cipherText, GetAppKey());
        }

        public static string Decrypt(string cipherText, string password)
        {
            try
            {
                //convert to byte
                byte[] initVectorBytes = Encoding.ASCII.GetBytes(_initVector);
                byte[] saltValueBytes = Encoding.ASCII.GetBytes(_saltValue);
                // Malformed Base64 throws here and ends in the catch below.
                byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

                //generate password
                PasswordDeriveBytes pwd = new PasswordDeriveBytes(password, saltValueBytes, _hashAlgorithm, _passwordIterations);
                // Must repeat Encrypt's derivation exactly, since any difference in salt, hash,
                // iterations or size produces a different key.
                byte[] key = pwd.GetBytes(_keySize / 8);

                //create RijndaelManaged object
                SymmetricAlgorithm symmetricKey = new RijndaelManaged();
                symmetricKey.Mode = CipherMode.CBC;
                symmetricKey.BlockSize = 128;

                //create decryptor and initialize
                ICryptoTransform decryptor = symmetricKey.CreateDecryptor(key, initVectorBytes);

                //create stream
                MemoryStream memoryStream = new MemoryStream(cipherTextBytes);
                CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

                //write all info to byte array
                byte[] plainTextBytes = new byte[cipherTextBytes.Length];
                int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                memoryStream.Close();
                cryptoStream.Close();
                // decryptedByteCount limits decoding so the unused zero tail of the buffer is
                // dropped.
                string plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);

                return plainText;
            }
            catch
            {
            }

            // Any exception yields "", including a wrong password that fails padding checks.
            // Callers therefore cannot tell a failure from an empty plaintext.
            return "";
        }

        private static string GetAppKey()
        {
            string appKey = "APP_KEY_PLACEHOLDER";

            return appKey;
        }

        /// <summary>
        /// Returns size random bytes as Base64, which is 4*ceil(size/3) characters long; for
        /// example, size 16 gives 24 characters.
        /// </summary>
        public static string CreateSalt(int size)
        {
            //create instance of the RNGCryptoServiceProvider
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

            //create byte array to hold the random value
            byte[] buff = new byte[size];

            //fill the array
            rng.GetBytes(buff);

            //return a Base64 string representation
            return Convert.ToBase64String(buff);
        }

        static string _saltValue = "SALT_PLH";
        static string _hashAlgorithm = "SHA1";
        /// <summary>
        /// Encrypt and Decrypt share these fields, so changing any of them makes previously
        /// encrypted text undecryptable.
        /// </summary>
        static int _passwordIterations = 3;
        static string _initVector = "IV_PLACEHOLDER16";
        static int _keySize = 256;
    }
}
