using System;
using System.Security.Cryptography;

namespace EVTARIX.CommonLib
{
		
	// Summary description for Encryption.

	internal class CEncryption
	{
		/// <summary>
		/// Text already encrypted can be read back only with these same bytes, and DES takes
		/// exactly eight of them.
		/// </summary>
		private const string SECURITY_KEY = "KEY00000"; // *** NEVER CHANGE ***
				
		// Encrypt a string
		public static string Encrypt (string clearText)
		{
			// Write the string to a bytearray
			byte[] sKey = System.Text.Encoding.ASCII.GetBytes( SECURITY_KEY );
			DESCryptoServiceProvider csp = new DESCryptoServiceProvider();
			ICryptoTransform ct = csp.CreateEncryptor(sKey, sKey);

			// encode the string, and get the bytearray.
			return Convert.ToBase64String(CryptoTransform(System.Text.Encoding.Unicode.GetBytes(clearText), ct));

		}
		
		
		// Decrypt a string
		public static string Decrypt (string encryptedText)
		{
			byte[] sKey = System.Text.Encoding.ASCII.GetBytes( SECURITY_KEY );
			DESCryptoServiceProvider csp = new DESCryptoServiceProvider();
			if (encryptedText.Length > 0)
			{
				ICryptoTransform ct = csp.CreateDecryptor(sKey, sKey);
				
				// Must decode as UTF-16 like Encrypt, or the round trip garbles the text.
				return System.Text.Encoding.Unicode.GetString(CryptoTransform( Convert.FromBase64String( encryptedText ), ct ));
			}
			else
			{
				// empty string
                return "0";   //  Not valid
			}
		}

		// Cryptography functions
		public static byte[] CryptoTransform( byte[] textBytes, ICryptoTransform cryptoTransform)
		{
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			CryptoStream cryptStream = new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Write);

			cryptStream.Write(textBytes, 0, textBytes.Length);
			// Closing writes the final padded block, so ToArray has to come after it.
			cryptStream.Close();

			byte[] cipherBytes = stream.ToArray();
			stream.Close();

			return cipherBytes;
		}
	}

}
