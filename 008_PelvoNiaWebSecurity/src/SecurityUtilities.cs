using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace PelvoNia.Web.Security
{
    /// <summary>
    /// Create security using generated key and iv
    /// </summary>
    public class SecurityUtilities
    {
        /// <summary>
        ///  default key
        /// </summary>
        public byte[] Key { get; private set; }
        /// <summary>
        /// default iv
        /// </summary>
        public byte[] IV { get; private set; }
        /// <summary>
        /// encrypt password
        /// 
        /// </summary>
        public string Password { get; private set; }
        public string SignaturePassword { get; private set; }
        /// <summary>
        /// Key and IV only serve as PBKDF2 salts in GenerateKey, so their length need not match
        /// TripleDES sizes, though each needs at least 8 bytes.
        /// </summary>
        public SecurityUtilities(byte[] key,byte[] iv,string password,string signaturepassword)
        {
            Key = key;
            IV= iv;
            Password= password;
            SignaturePassword= signaturepassword;
        }
        public SecurityUtilities(string base64Key, string base64Iv, string password, string signaturepassword)
        {
            // Throws FormatException when either string is not valid base64.
            Key=Convert.FromBase64String(base64Key);
            IV= Convert.FromBase64String(base64Iv);
            Password = password;
            SignaturePassword = signaturepassword;
        }

        public SecurityUtilities()
        {
            IV = new byte[]{ 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12 };
            Key = new byte[] { 0x21, 0x22, 0x23, 0x24, 0x25, 0x26, 0x27, 0x28, 0x29, 0x2A, 0x2B, 0x2C, 0x2D, 0x2E, 0x2F, 0x30, 0x31, 0x32 };
            Password = "Default";
            SignaturePassword = "Default";
        }
        /// <summary>
        /// Initiat security utility
        /// </summary>
        /// <param name="password">the password</param>
        /// <param name="signature">the signature</param>
        public SecurityUtilities(string password, string signature)
        {
            // These arrays differ from the parameterless constructor's, so the two derive
            // different keys from the same password and signature.
            IV =new byte[] { 0x41, 0x42, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4A, 0x4B, 0x4C, 0x4D, 0x4E, 0x4F, 0x50, 0x51, 0x52, 0x53, 0x54 };
            Key = new byte[] { 0x61, 0x62, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6A, 0x6B, 0x6C, 0x6D, 0x6E, 0x6F, 0x70, 0x71, 0x72, 0x73, 0x74 };
            Password = password;
            SignaturePassword = signature;
        }

        public void SetSignature(object signature)
        {
            // The hash is computed with the current Password and SignaturePassword before the
            // replacement. Afterwards every derived key changes, and data encrypted earlier no
            // longer decrypts.
            var hash = this.Signature(signature);
            SignaturePassword = hash;
        }
        public void SetPassword(string password)
        {
            Password = password;
        }
        /// <summary>
        /// Generate key using password Based Derivation function 
        /// </summary>
        /// <param name="salt">The byte[] Salt</param>
        /// <param name="size">The size of blocks generated</param>
        /// <returns></returns>
        public byte[] GenerateKey(byte[] salt, int size)
        {
            // Both values are joined with ':' and stretched over 1000 iterations, so identical
            // inputs always give identical bytes.
            var rfc = new Rfc2898DeriveBytes(($"{Password}:{this.SignaturePassword}"), salt, 1000);
            return rfc.GetBytes(size);
        }

        /// <summary>
        /// Encrypt a string to byte[]
        /// </summary>
        /// <param name="content">The content to be encrypted</param>
        /// <returns>Encrypted byte[]</returns>
        public byte[] Encrypt(string content)
        {
            using var tripleDes = TripleDES.Create();
            var bytes = Encoding.UTF8.GetBytes(content);
            // 16 bytes selects two-key TripleDES and 8 bytes matches its block size. Both are
            // rederived on every call, so the same content always yields the same ciphertext,
            // which Signature depends on.
            tripleDes.Key = GenerateKey(Key, 16);
            tripleDes.IV = GenerateKey(IV, 8);
            var encryptor = tripleDes.CreateEncryptor();
            using var memoryStream = new MemoryStream();
            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
            {
                cryptoStream.Write(bytes, 0, bytes.Length);
                // Writes the final padded block. Output is a multiple of 8 bytes, so 5 UTF-8 bytes
                // give 8 and 8 give 16.
                cryptoStream.FlushFinalBlock();
            }
            // ToArray still works after disposing the CryptoStream closed the MemoryStream.
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Encrypt an object to byte[]
        /// </summary>
        /// <param name="content">The object to be encrypted</param>
        /// <returns>Encrypted byte[]</returns>
        public byte[] EncryptObject(object content)
        {
            var json = JsonSerializer.Serialize(content);
            return this.Encrypt(json);
        }


        /// <summary>
        /// Decrypt encrypted byte[] to string
        /// </summary>
        /// <param name="encryptedContent">Encrypted byte[] with Key and IV</param>
        /// <returns>Plain text</returns>
        public string Decrypt(byte[] encryptedContent)
        {
            StringBuilder builder =new StringBuilder();
            try
            {
                using var tripleDes = TripleDES.Create();
                tripleDes.Key = GenerateKey(Key, 16);
                tripleDes.IV = GenerateKey(IV, 8);
                var decryptor = tripleDes.CreateDecryptor();
                using var memoryStream = new MemoryStream(encryptedContent);
                using var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
                var streamReader = new StreamReader(cryptoStream);
                 builder.Append(streamReader.ReadToEnd());
            }
            catch
            {
                // Any failure returns this text plus a newline instead of throwing. DecryptObject
                // then throws a JsonException, because the text is not JSON.
                builder.AppendLine("incorrect key");
            }
          
            return builder.ToString();
        }
        /// <summary>
        /// Decrypt encrypted byte[] to object
        /// </summary>
        /// <typeparam name="T">The deserialized object</typeparam>
        /// <param name="encryptedText">Decrypting content</param>
        /// <returns>Object</returns>
        public T DecryptObject<T>(byte[] encryptedText)
        {
            string json =this.Decrypt(encryptedText);
            return JsonSerializer.Deserialize<T>(json);
        }


        /// <summary>
        ///Generates the unique signature of any given object to ensure non-repudiation and content validity.
        //  Example: Validate the signature of an object passed to an api
        /// </summary>
        /// <param name="content">Object to generate signature</param>
        /// <returns>Hashed string</returns>
        public string Signature(object content)
        {
            StringBuilder builder = new StringBuilder();
            var contentDerived = this.EncryptObject(content);
            using var sha256 = SHA256.Create();
            // The hash covers the ciphertext, so it depends on Key, IV, Password and
            // SignaturePassword. An instance with other values signs the same object differently.
            var byteHash = sha256.ComputeHash(contentDerived);
            // Always 64 uppercase hex characters.
            builder.Append(Convert.ToHexString(byteHash));
            return builder.ToString();
        }

        /// <summary>
        /// Validate a signature against a new signed object
        /// </summary>
        /// <param name="newObjectToSign">Object the new signature</param>
        /// <param name="oldSignature">Currently availableSignature</param>
        /// <returns>True or False</returns>
        public bool ValidateSignature(object newObjectToSign, string oldSignature)
        {
            //verify the old sign to be same as new one to avoid content alterationguaranteeing non-repudiation,data alteration
            var newSignature = Signature(newObjectToSign);
            // Lowercase stored signatures also match. A null oldSignature returns false.
            return newSignature.Equals(oldSignature, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Convert object to hex format
        /// </summary>
        /// <param name="content">Content to be converted to hex</param>
        /// <returns>String with hex format</returns>
        public string ConvertToHex(object content)
        {
            var convertedBytes = EncryptObject(content);
            return Convert.ToHexString(convertedBytes);
        }

        /// <summary>
        /// Convert object to base64 format
        /// </summary>
        /// <param name="content">Content to be converted to base64</param>
        /// <returns>String with base64 format</returns>
        public string ConvertToBase64(object content)
        {
            var convertedBytes = EncryptObject(content);
            return Convert.ToBase64String(convertedBytes);
        }

        /// <summary>
        /// Convert string of base64 format to object
        /// </summary>
        /// <typeparam name="T">The deserialized object</typeparam>
        /// <param name="base64String">Base64 formated string</param>
        /// <returns>Deserialized object</returns>
        public T ConvertFromBase64<T>(string base64String)
        {
            var convertedBytes = Convert.FromBase64String(base64String);
            return this.DecryptObject<T>(convertedBytes);
        }

        /// <summary>
        /// Convert string of hex format to object
        /// </summary>
        /// <param name="hexContent">Hex formated string</param>
        /// <returns>Deserialized object</returns>
        public object ConvertFromHex(string hexContent)
        {
            var convertedBytes =Convert.FromHexString(hexContent);
            // Deserializing to object yields a JsonElement, not the original type.
            return DecryptObject<object>(convertedBytes);
        }
        /// <summary>
        /// Convert object to string
        /// </summary>
        /// <param name="content">The object to converted to string</param>
        /// <param name="seperator">Character to join the bytes</param>
        /// <returns>Byte joined string by seperator</returns>
        public string ConvertToPlainString(object content,char seperator='_')
        {
            var convertedBytes = EncryptObject(content);
            return JoinBytes(convertedBytes,seperator);
        }

        /// <summary>
        /// Convert string to object
        /// </summary>
        /// <param name="plainString">String to be converted to bytes and deserialized to object</param>
        /// <param name="seperator">Character joined the bytes</param>
        /// <returns>Deserialized object</returns>
        public object ConvertFromPlainString(string plainString,char seperator='_')
        {
            
        var convertedBytes=    GetBytes(plainString,seperator);
            return DecryptObject<object>(convertedBytes);
        }
        private string JoinBytes(byte[] bytes,char seperator)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var item in bytes)
            {
                // Bytes are written in decimal, so {7, 200, 15} becomes "7_200_15". The separator
                // must not be a digit, or TrimEnd and Split would cut into byte values.
                stringBuilder.Append(item.ToString()+seperator);
            }
            return stringBuilder.ToString().TrimEnd(seperator);
        }     
        private byte[] GetBytes(string plainString,char seperator)
        {
            var list=new List<byte>();
            // Repeated separators are tolerated. byte.Parse throws on non-numeric parts or values
            // above 255.
            var values= plainString.Split(seperator, StringSplitOptions.RemoveEmptyEntries);    
            foreach (var item in values)
            {
                list.Add(byte.Parse(item));
            }
            return list.ToArray();
        }
    }
}
