/*
 * Turns text into Base64 AES ciphertext and back, using a key and IV derived once from constant
 * strings, so text protected in one run can be restored in another. ProtectText runs AesEncrypt
 * then BytesToPrintable, and RestoreProtectedText runs PrintableToBytes then AesDecrypt; both
 * return null for null or empty input. HoldsPassword lets callers decide whether a connection
 * string is written protected.
 */
using System.Linq;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;


namespace BlueCieloECM.TagSynchronizer
{
	internal static class SecurityHelper
	{
		/// <summary>
		/// Takes the first KeySize / 8 = 16 ASCII bytes of the primer for an AES-128 key, and the
		/// IV below likewise takes 16 bytes, the AES block length. A primer shorter than 16
		/// characters would make GetRange throw when the class is first used. The consts are
		/// compile-time values, so declaring them after these fields does no harm.
		/// </summary>
		private static byte[] Key = Encoding.ASCII.GetBytes(KeyPrimer).ToList().GetRange(0, KeySize / 8).ToArray();
		private static byte[] InitializationVector = Encoding.ASCII.GetBytes(InitializationVectorPrimer).ToList().GetRange(0, BlockSize / 8).ToArray();
		private const string KeyPrimer = "KEY_PRIMER_PLACEHOLDER";
		private const int KeySize = 128;
		private const string InitializationVectorPrimer = "configuration strings";
		private const int BlockSize = 128;

		public static string ProtectText(string text)
		{
			return string.IsNullOrEmpty(text)
				? null
				: BytesToPrintable(AesEncrypt(text, Key, InitializationVector));
		}

		public static string RestoreProtectedText(string protectedText)
		{
			return string.IsNullOrEmpty(protectedText)
				? null
				: AesDecrypt(PrintableToBytes(protectedText), Key, InitializationVector);
		}

		/// <summary>
		/// True when a connection string holds a non-empty Password or Pwd value (any case, spaces
		/// allowed around "="); such strings are written protected.
		/// </summary>
		public static bool HoldsPassword(string connectionString)
		{
			// For example "Server=a;Pwd = x" matches, while "Password=;" does not, because the
			// first character after "=" must be neither ";" nor whitespace.
			return connectionString != null && Regex.IsMatch(connectionString, @"(PASSWORD|PWD)\s*=\s*[^;\s]", RegexOptions.IgnoreCase);
		}

		// -- SUPPORT
		private static byte[] AesEncrypt(string plainText, byte[] key, byte[] initializationVector)
		{
			if (key == null || key.Length <= 0)
				throw new System.ArgumentNullException("Key");
			if (initializationVector == null || initializationVector.Length <= 0)
				throw new System.ArgumentNullException("iv");

			if (plainText == null) plainText = string.Empty;

			using (var aesAlg = new AesCryptoServiceProvider())
			{
				aesAlg.Key = key;
				aesAlg.IV = initializationVector;

				ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

				using (MemoryStream msEncrypt = new MemoryStream())
				{
					using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
					{
						using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
						{
							swEncrypt.Write(plainText);
						}
					}
					// ToArray runs only after the writer and CryptoStream are disposed, because
					// closing the CryptoStream writes the final padded block. For example five
					// ASCII characters become five UTF-8 bytes, padded to one 16-byte block.
					return msEncrypt.ToArray();
				}
			}
		}

		private static string AesDecrypt(byte[] cipherText, byte[] key, byte[] initializationVector)
		{
			if (cipherText == null || cipherText.Length == 0)
				throw new System.ArgumentNullException("cipherText");
			if (key == null || key.Length == 0)
				throw new System.ArgumentNullException("key");
			if (initializationVector == null || initializationVector.Length == 0)
				throw new System.ArgumentNullException("iv");


			using (var aesAlg = new AesCryptoServiceProvider())
			{
				aesAlg.Key = key;
				aesAlg.IV = initializationVector;

				ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

				using (MemoryStream msDecrypt = new MemoryStream(cipherText))
				{
					using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
					{
						using (StreamReader srDecrypt = new StreamReader(csDecrypt))
						{
							// Ciphertext that is not a whole number of 16-byte blocks, or whose
							// padding does not check out under this key, makes this read throw a
							// CryptographicException.
							return srDecrypt.ReadToEnd();
						}
					}
				}
			}
		}

		private static string BytesToPrintable(byte[] inputData)
		{
			if (inputData == null) return null;

			using (ICryptoTransform cryptoTransform = new ToBase64Transform())
			{
				using (var memoryStream = new MemoryStream())
				{
					byte[] outputBytes = new byte[cryptoTransform.OutputBlockSize];

					int numBytesWrote;
					int inputOffset = 0;
					// ToBase64Transform takes 3 bytes per block and cannot take several at once,
					// so the loop feeds 3-byte blocks while more than 3 bytes remain. It leaves 1
					// to 3 bytes for TransformFinalBlock, which adds "=" padding. For 16 bytes,
					// five passes turn 15 bytes into 20 characters and the last byte becomes 4
					// more, 24 in all.
					if (!cryptoTransform.CanTransformMultipleBlocks)
						while (inputData.Length - inputOffset > cryptoTransform.InputBlockSize)
						{
							numBytesWrote = cryptoTransform.TransformBlock(inputData, inputOffset, cryptoTransform.InputBlockSize, outputBytes, 0);
							memoryStream.Write(outputBytes, 0, numBytesWrote);
							inputOffset += cryptoTransform.InputBlockSize;
						}
					outputBytes = cryptoTransform.TransformFinalBlock(inputData, inputOffset, inputData.Length - inputOffset);
					memoryStream.Write(outputBytes, 0, outputBytes.Length);
					return Encoding.ASCII.GetString(memoryStream.ToArray());
				}
			}
		}

		private static byte[] PrintableToBytes(string encodedText)
		{
			if (string.IsNullOrEmpty(encodedText)) return null;
			using (var memoryStream = new MemoryStream())
			{
				using (ICryptoTransform cryptoTransform = new FromBase64Transform())
				{
					byte[] inputData = Encoding.ASCII.GetBytes(encodedText);
					byte[] outputBytes = new byte[cryptoTransform.OutputBlockSize];
					int numBytesWrote;
					int inputOffset = 0;
					// FromBase64Transform takes one character per block and holds partial groups
					// until four characters are in hand. The loop therefore feeds all but the last
					// character, and TransformFinalBlock flushes the rest; input that is not valid
					// Base64 throws a FormatException.
					if (!cryptoTransform.CanTransformMultipleBlocks)
						while (inputData.Length - inputOffset > cryptoTransform.InputBlockSize)
						{
							numBytesWrote = cryptoTransform.TransformBlock(inputData, inputOffset, cryptoTransform.InputBlockSize,
								outputBytes, 0);
							memoryStream.Write(outputBytes, 0, numBytesWrote);
							inputOffset += cryptoTransform.InputBlockSize;
						}
					outputBytes = cryptoTransform.TransformFinalBlock(inputData, inputOffset, inputData.Length - inputOffset);
					memoryStream.Write(outputBytes, 0, outputBytes.Length);
					return memoryStream.ToArray();
				}
			}
		}
		
	}
}
