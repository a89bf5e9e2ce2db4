using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GaltaRio.ToolBox.Common.Extensions
{
	public static class StringExtensions
	{
		public static string ToMD5(this string aInput)
		{
			return _hex(MD5.HashData(Encoding.UTF8.GetBytes(aInput)));
		}

		public static string ToSHA1(this string aInput)
		{
			return _hex(SHA1.HashData(Encoding.UTF8.GetBytes(aInput)));
		}

		public static string ToSHA256(this string aInput)
		{
			return _hex(SHA256.HashData(Encoding.UTF8.GetBytes(aInput)));
		}

		/// <summary>
		/// AES with a key made from the passphrase and a fresh IV in front, as base64. An empty
		/// passphrase leaves the text as it is.
		/// </summary>
		public static string Encrypt(this string aPlain, string aPassphrase)
		{
			if(string.IsNullOrEmpty(aPassphrase))
			{
				return aPlain;
			}

			using(Aes aes = Aes.Create())
			{
				aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(aPassphrase));
				using(MemoryStream output = new MemoryStream())
				{
					output.Write(aes.IV, 0, aes.IV.Length);
					using(CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						byte[] plain = Encoding.UTF8.GetBytes(aPlain);
						crypto.Write(plain, 0, plain.Length);
					}
					return Convert.ToBase64String(output.ToArray());
				}
			}
		}

		/// <summary>
		/// The reverse of Encrypt; "" when the text was not encrypted with this passphrase.
		/// </summary>
		public static string Decrypt(this string aCipher, string aPassphrase)
		{
			if(string.IsNullOrEmpty(aPassphrase))
			{
				return aCipher;
			}

			try
			{
				byte[] data = Convert.FromBase64String(aCipher);
				using(Aes aes = Aes.Create())
				{
					aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(aPassphrase));
					byte[] iv = new byte[aes.BlockSize / 8];
					Array.Copy(data, iv, iv.Length);
					aes.IV = iv;
					return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
				}
			}
			catch(Exception)
			{
				return string.Empty;
			}
		}

		private static string _hex(byte[] aBytes)
		{
			return Convert.ToHexString(aBytes).ToLower();
		}
	}
}
