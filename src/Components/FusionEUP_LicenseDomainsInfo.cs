using System;
using System.Security.Cryptography;
using System.IO;

namespace Fusion.EncryptedUserProfile.Components
{ 
	/// <summary>
	/// Info class for FusionEUP_LicenseDomainsInfo
	/// </summary>
	
	public class FusionEUP_LicenseDomainsInfo
    {
        #region PrivateMembers

        private int mDomainLicId;
        private string mDomain;
        private string mLastCheck;
        private string mDomainStatus;
        
        private string passPhrase = "<PASSPHRASE_PLACEHOLDER>";          // can be any string
        private string saltValue = "<SALT_PLACEHOLDER>";          // can be any string
        private string hashAlgorithm = "SHA1";             // can be "MD5"
        private int passwordIterations = 2;                  // can be any number
        private string initVector = "@1B2c3D4e5F6g7H8";    // must be 16 bytes
        private int keySize = 256;               // can be 192 or 128

        #endregion

        public FusionEUP_LicenseDomainsInfo()
        {
            passPhrase = DotNetNuke.Entities.Host.Host.GUID;
            saltValue = DotNetNuke.Entities.Host.Host.GUID;
            EncryptInput = false;
        }

        /// <summary>
        /// Indicates whether to encrypt the Domain, Domain status, and Last Check Date/Time or not.
        /// </summary>
        public bool EncryptInput { get; set; }

        /// <summary>
        /// Gets and sets the DomainLicId
        /// </summary>                
        public int DomainLicId
        {
            get 
            { 
                return mDomainLicId; 
            }
            set 
            { 
                mDomainLicId = value; 
            }
        }

        /// <summary>
        /// Gets and sets the Domain
        /// </summary>                
        public string Domain
        {
            get 
            { 
                return mDomain; 
            }
            set 
            { 
                mDomain = value;
                if (EncryptInput)
                {
                    mDomain = Encrypt(mDomain, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                }
            }
        }

        /// <summary>
        /// Gets and sets the LastCheck
        /// </summary>                
        public string LastCheck
        {
            get 
            { 
                return mLastCheck; 
            }
            set 
            { 
                mLastCheck = value; 
                if (EncryptInput)
                {
                    mLastCheck = Encrypt(mLastCheck, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                }
            }
        }


        /// <summary>
        /// Gets and sets the Domain Active
        /// </summary>                
        public string DomainStatus
        {
            get
            {
                return mDomainStatus;
            }
            set
            {
                mDomainStatus = value;
                if (EncryptInput)
                {
                    mDomainStatus = Encrypt(mDomainStatus, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                }
            }
        }

        public string DecryptedDomain
        {
            get
            {
                return Decrypt(mDomain, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize); ;
            }
        }

        public string DecryptedDomainLastCheck
        {
            get
            {
                return Decrypt(mLastCheck, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize); ;
            }
        }


        public string DecryptedDomainDomainStatus
        {
            get
            {
                return Decrypt(mDomainStatus, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize); ;
            }
        }

        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // If parameter is not of the same type return false.
            if (this.GetType() != obj.GetType())
            {
                return false;
            }
            var item = (FusionEUP_LicenseDomainsInfo)obj;

            // Return true if the fields match:
            return this.mDomainLicId.Equals(item.DomainLicId);
        }

        public override int GetHashCode()
        {
            return this.mDomainLicId.GetHashCode();
        }


        /// <summary> 
        /// Encrypts specified plaintext using Rijndael symmetric key algorithm 
        /// and returns a base64-encoded result. 
        /// </summary> 
        /// <param name="plainText"> 
        /// Plaintext value to be encrypted. 
        /// </param> 
        /// <param name="passPhrase"> 
        /// Passphrase from which a pseudo-random password will be derived. The 
        /// derived password will be used to generate the encryption key. 
        /// Passphrase can be any string. In this example we assume that this 
        /// passphrase is an ASCII string. 
        /// </param> 
        /// <param name="saltValue"> 
        /// Salt value used along with passphrase to generate password. Salt can 
        /// be any string. In this example we assume that salt is an ASCII string. 
        /// </param> 
        /// <param name="hashAlgorithm"> 
        /// Hash algorithm used to generate password. Allowed values are: "MD5" and 
        /// "SHA1". SHA1 hashes are a bit slower, but more secure than MD5 hashes. 
        /// </param> 
        /// <param name="passwordIterations"> 
        /// Number of iterations used to generate password. One or two iterations 
        /// should be enough. 
        /// </param> 
        /// <param name="initVector"> 
        /// Initialization vector (or IV). This value is required to encrypt the 
        /// first block of plaintext data. For RijndaelManaged class IV must be  
        /// exactly 16 ASCII characters long. 
        /// </param> 
        /// <param name="keySize"> 
        /// Size of encryption key in bits. Allowed values are: 128, 192, and 256. 
        /// Longer keys are more secure than shorter keys. 
        /// </param> 
        /// <returns> 
        /// Encrypted value formatted as a base64-encoded string.         
        /// </returns> 
        public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            // Convert strings into byte arrays. 
            // Let us assume that strings only contain ASCII codes. 
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8  
            // encoding. 
            byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);
            // Convert our plaintext into a byte array. 
            // Let us assume that plaintext contains UTF8-encoded characters. 
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            // First, we must create a password, from which the key will be 
            // derived. This password will be generated from the specified 
            // passphrase and salt value. The password will be created using 
            // the specified hash algorithm. Password creation can be done in 
            // several iterations. 
            var password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption 
            // key. Specify the size of the key in bytes (instead of bits). 
            byte[] keyBytes = password.GetBytes(keySize / 8);

            var rm = new RijndaelManaged
            {
                Mode = CipherMode.CBC
                // PaddingMode.PKCS7 is used by default
            };

            // Create encryptor object from the RijndaelManaged class instance. 
            // Encryptor uses Rijndael algorithm. 
            ICryptoTransform encryptor = rm.CreateEncryptor(keyBytes, initVectorBytes);
 
            // Define memory stream which will be used to hold encrypted data. 
            MemoryStream memoryStream = new MemoryStream();                
 
            // Define cryptographic stream (always use Write mode for encryption). 
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

            // Start encrypting. 
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

            // Finish encrypting. 
            cryptoStream.FlushFinalBlock();
 
            // Convert our encrypted data from a memory stream into a byte array. 
            byte[] cipherTextBytes = memoryStream.ToArray();

            // Close both streams. 
            memoryStream.Close();
            cryptoStream.Close();

            // Convert encrypted data into a base64-encoded string. 
            string cipherText = Convert.ToBase64String(cipherTextBytes);
 
            // Return encrypted string. 
            return cipherText;
        }

        /// <summary> 
        /// Decrypts specified ciphertext using Rijndael symmetric key algorithm. 
        /// </summary> 
        /// <param name="cipherText"> 
        /// Base64-formatted ciphertext value. 
        /// </param> 
        /// <param name="passPhrase"> 
        /// Passphrase from which a pseudo-random password will be derived. The 
        /// derived password will be used to generate the encryption key. 
        /// Passphrase can be any string. In this example we assume that this 
        /// passphrase is an ASCII string. 
        /// </param> 
        /// <param name="saltValue"> 
        /// Salt value used along with passphrase to generate password. Salt can 
        /// be any string. In this example we assume that salt is an ASCII string. 
        /// </param> 
        /// <param name="hashAlgorithm"> 
        /// Hash algorithm used to generate password. Allowed values are: "MD5" and 
        /// "SHA1". SHA1 hashes are a bit slower, but more secure than MD5 hashes. 
        /// </param> 
        /// <param name="passwordIterations"> 
        /// Number of iterations used to generate password. One or two iterations 
        /// should be enough. 
        /// </param> 
        /// <param name="initVector"> 
        /// Initialization vector (or IV). This value is required to encrypt the 
        /// first block of plaintext data. For RijndaelManaged class IV must be 
        /// exactly 16 ASCII characters long. 
        /// </param> 
        /// <param name="keySize"> 
        /// Size of encryption key in bits. Allowed values are: 128, 192, and 256. 
        /// Longer keys are more secure than shorter keys. 
        /// </param> 
        /// <returns> 
        /// Decrypted string value. 
        /// </returns> 
        /// <remarks> 
        /// Most of the logic in this function is similar to the Encrypt 
        /// logic. In order for decryption to work, all parameters of this function 
        /// - except cipherText value - must match the corresponding parameters of 
        /// the Encrypt function which was called to generate the 
        /// ciphertext. 
        /// </remarks> 
        public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            // Convert strings defining encryption key characteristics into byte  
            // arrays. Let us assume that strings only contain ASCII codes. 
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8 
            // encoding. 
            byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);

            // Convert our ciphertext into a byte array. 
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);
 
            // First, we must create a password, from which the key will be  
            // derived. This password will be generated from the specified  
            // passphrase and salt value. The password will be created using 
            // the specified hash algorithm. Password creation can be done in 
            // several iterations. 
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption 
            // key. Specify the size of the key in bytes (instead of bits). 
            byte[] keyBytes = password.GetBytes(keySize / 8);

            var symmetricKey = new RijndaelManaged
            {
                Mode = CipherMode.CBC
                // PaddingMode.PKCS7 is used by default
            };
 
            // Generate decryptor from the existing key bytes and initialization  
            // vector. Key size will be defined based on the number of the key  
            // bytes. 
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);
 
            // Define memory stream which will be used to hold encrypted data. 
            MemoryStream memoryStream = new MemoryStream(cipherTextBytes);                
 
            // Define cryptographic stream (always use Read mode for decryption). 
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
 
            // Since at this point we don't know what the size of decrypted data 
            // will be, allocate the buffer long enough to hold ciphertext; 
            // plaintext is never longer than ciphertext.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            // Start decrypting. 
            int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

            // Close both streams. 
            memoryStream.Close();
            cryptoStream.Close();

            // Convert decrypted data into a string.  
            // Let us assume that the original plaintext string was UTF8-encoded. 
            string plainText = System.Text.Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);

            // Return decrypted string.    
            return plainText;
        }
        
    }
}
