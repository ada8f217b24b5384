using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Fusion.EncryptedUserProfile.Components
{
    public class CryptoHelper
    {
        //encrypt a plain string with a 16-byte private key and a 16-byte IV
        public static string encrypt(string text, string pKey, string pIV)
        {
            var cryptoProvider = new AesCryptoServiceProvider();
            cryptoProvider.BlockSize = 128; //16 bytes
            cryptoProvider.KeySize = 128;   //16 bytes
            cryptoProvider.IV = Encoding.UTF8.GetBytes(pKey);   //16 bytes
            cryptoProvider.Key = Encoding.UTF8.GetBytes(pIV);   //16 bytes
            cryptoProvider.Mode = CipherMode.CBC; 
            cryptoProvider.Padding = PaddingMode.PKCS7; 
            var plainBuffer = Encoding.Unicode.GetBytes(text);
            using (var encryptor = cryptoProvider.CreateEncryptor())
            {
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBuffer, 0, plainBuffer.Length));
            }
        }

        static byte[] EncryptStringToBytes_Aes(string plainText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException("plainText");
            }
            if (Key == null || Key.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }
            byte[] encrypted;

            // Create a new AesManaged.    
            using (Aes aesAlg = Aes.Create())
            {
                Console.Out.WriteLine(Encoding.ASCII.GetString(aesAlg.IV).Length);
                // Create encryptor    
                aesAlg.Key = Key;
                aesAlg.IV = IV;
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                // Create MemoryStream    
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    // Create crypto stream using the CryptoStream class. This class is the key to encryption    
                    // and encrypts and decrypts data from any given stream. In this case, we will pass a memory stream    
                    // to encrypt    
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        // Create StreamWriter and write data to a stream    
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            swEncrypt.Write(plainText);
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }


            // Return encrypted bytes from the memory stream.    
            return encrypted;
        }

        //decrypt an encrypted string with the same 16-byte private KEY and 16-byte IV
        public static string decrypt(string text, string pKey, string pIV)
        {
            var cryptoProvider = new AesCryptoServiceProvider();
            cryptoProvider.BlockSize = 128; //16 bytes
            cryptoProvider.KeySize = 128;   //16 bytes
            cryptoProvider.IV = Encoding.UTF8.GetBytes(pKey);   //16 bytes
            cryptoProvider.Key = Encoding.UTF8.GetBytes(pIV);   //16 bytes
            cryptoProvider.Mode = CipherMode.CBC; 
            cryptoProvider.Padding = PaddingMode.PKCS7; 
            var cryptBuffer = Convert.FromBase64String(text);
            using (var decryptor = cryptoProvider.CreateDecryptor())
            {
                var plainBuffer = decryptor.TransformFinalBlock(cryptBuffer, 0, cryptBuffer.Length);
                return Encoding.Unicode.GetString(plainBuffer);
            }
        }

        static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Check arguments.    
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (Key == null || Key.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }
            // Declare the string used to hold the decrypted text.   
            string plaintext = null;

            // Create an Aes object with the specified key and IV.    
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                // Create the streams used for decryption.    
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            // Read the decrypted bytes from the decrypting stream    
                            // and place them in a string.    
                            plaintext = srDecrypt.ReadToEnd();
                    }
                }
            }

            return plaintext;
        }
    }
}
