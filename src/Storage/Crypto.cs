using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;


namespace PELRAZO.Storage
{
    /// <summary>
    /// AES-style symmetric encryption. Key and IV both come from the password through PBKDF2 with a
    /// fixed salt.
    /// </summary>
    internal static class Crypto
	{
        private static readonly byte[] salt = Encoding.ASCII.GetBytes("REPLACE_WITH_SALT_VALUE");

        internal static string Encrypt(string textToEncrypt, string encryptionPassword)
		{
			// The key is derived before the empty check, so an empty input still pays the
			// derivation cost.
			RijndaelManaged rijndaelManaged = GetAlgorithm(encryptionPassword);

            // Null or empty input gives "" rather than ciphertext. Decrypt maps "" back to "".
            if (textToEncrypt == null || textToEncrypt == "") return "";

            // Have to call Dispose on a CryptoStream in order to flush (encrypt) tthe correct output to the underlying memory stream
            // This Dispose call is handled inside InMemoryCrypt
            // Dispose on the transfrom is used to release unmanaged resources
            byte[] encryptedBytes;
			using (ICryptoTransform transform = rijndaelManaged.CreateEncryptor(rijndaelManaged.Key, rijndaelManaged.IV))
			{
				byte[] textBytes = Encoding.UTF8.GetBytes(textToEncrypt);
				encryptedBytes = InMemoryCrypt(textBytes, transform);
			}

            // Return encrypted string
			return Convert.ToBase64String(encryptedBytes);
		}

		internal static string Decrypt(string encryptedText, string encryptionPassword)
		{
			RijndaelManaged rijndaelManaged = GetAlgorithm(encryptionPassword);

            if (encryptedText == null || encryptedText == "") return "";


            // Have to call Dispose on a CryptoStream in order to flush (encrypt) tthe correct output to the underlying memory stream
            // This Dispose call is handled inside InMemoryCrypt
            // Dispose on the transfrom is used to release unmanaged resources
            byte[] decryptedBytes;
			using (ICryptoTransform transform = rijndaelManaged.CreateDecryptor(rijndaelManaged.Key, rijndaelManaged.IV))
			{
				// Throws FormatException on input that is not Base64. A wrong password or corrupt
				// data throws when the CryptoStream is disposed.
				byte[] encryptedBytes = Convert.FromBase64String(encryptedText);
				decryptedBytes = InMemoryCrypt(encryptedBytes, transform);
			}

            // Return decrypted string
			return Encoding.UTF8.GetString(decryptedBytes);
		}

		/// <summary>
		/// Disposing the CryptoStream writes the final padded block. Reading the MemoryStream
		/// before that point would lose data.
		/// </summary>
		private static byte[] InMemoryCrypt(byte[] data, ICryptoTransform transform)
		{
			MemoryStream memory = new MemoryStream();

			using (Stream stream = new CryptoStream(memory, transform, CryptoStreamMode.Write))
			{
				stream.Write(data, 0, data.Length);
			}

			return memory.ToArray();
		}

		/// <summary>
		/// The same password always yields the same key and the same IV, so equal plaintexts
		/// encrypt to equal ciphertexts.
		/// </summary>
		private static RijndaelManaged GetAlgorithm(string encryptionPassword)
		{
			// Create an encryption key from the encryptionPassword and salt.
			var key = new Rfc2898DeriveBytes(encryptionPassword, salt);

			// Declare that we are using the RijndaelManaged encryption algorithm.
			var rijndaelManaged = new RijndaelManaged();

			// Key size in bytes
			var keySize = rijndaelManaged.KeySize / 8;

			// Block size in bytes
			var blockSize = rijndaelManaged.BlockSize / 8;	// Keep this divide by 8,otherwise it won't work

            // Set key and IV
            rijndaelManaged.Key = key.GetBytes(keySize);
			// The IV takes the bytes that follow the key in the same derivation stream. Defaults:
			// a 256-bit key gives 32 bytes, then a 128-bit block gives 16 bytes.
			rijndaelManaged.IV = key.GetBytes(blockSize);

			return rijndaelManaged;
		}
    }
}
