/*
 * Wraps MD5 hashing of strings, byte arrays and files, and DES encryption of byte arrays and
 * strings. Every DES call goes through one private DESTransform and differs only in padding mode
 * and direction. The string variants turn text into bytes with StringUtils.DefaultEncoding and a
 * string key into key bytes with DESKey, then return Base64 or hex. Each decrypt method must match
 * its encrypt method's padding and text form.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System;

namespace Dorsavo.Utils
{
	/// <summary>
	/// 加解密算法（MD5摘要、DES加解密）
	/// </summary>
	public static class Algorism
	{
		#region MD5

		/// <summary>
		/// 字符串的MD5摘要（16进制字符串）
		/// </summary>
		public static string MD5Digest(string value)
		{
			// A null string hashes the same way as an empty one.
			return MD5Digest(StringUtils.DefaultEncoding.GetBytes(value ?? string.Empty));
		}

		/// <summary>
		/// 字节数组的MD5摘要（16进制字符串）
		/// </summary>
		public static string MD5Digest(byte[] data)
		{
			using (MD5 md5 = MD5.Create())
			{
				return StringUtils.ByteToHexStr(md5.ComputeHash(data));
			}
		}

		/// <summary>
		/// 文件的MD5摘要（16进制字符串）
		/// </summary>
		public static string MD5FileStr(string path)
		{
			using (MD5 md5 = MD5.Create())
			{
				// FileShare.ReadWrite lets the file be hashed while another process still has it
				// open for writing.
				using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					return StringUtils.ByteToHexStr(md5.ComputeHash(stream));
				}
			}
		}

		#endregion

		#region DES

		/// <summary>
		/// DES加密字节数组（PKCS7填充，密钥兼作向量）
		/// </summary>
		public static byte[] DESEnBytes(byte[] key, byte[] data, int count)
		{
			return DESTransform(key, data, count, PaddingMode.PKCS7, true);
		}

		/// <summary>
		/// DES解密字节数组
		/// </summary>
		public static byte[] DESDeBytes(byte[] key, byte[] data, int count)
		{
			return DESTransform(key, data, count, PaddingMode.PKCS7, false);
		}

		/// <summary>
		/// DES加密字符串，结果为Base64（以\0补足，解密后需去掉末尾的\0）
		/// </summary>
		public static string DESEnString(string key, string value)
		{
			byte[] data = StringUtils.DefaultEncoding.GetBytes(value);
			// Zero padding only fills up to the next 8-byte block: a 5-byte input gives 8 bytes
			// and an 8-byte input stays 8. PKCS7, used by the hex variants, gives 8 and 16 for the
			// same inputs.
			return Convert.ToBase64String(DESTransform(DESKey(key), data, data.Length, PaddingMode.Zeros, true));
		}

		/// <summary>
		/// DES解密Base64字符串
		/// </summary>
		public static string DESDeString(string key, string value)
		{
			byte[] data = Convert.FromBase64String(value);
			return StringUtils.DefaultEncoding.GetString(DESTransform(DESKey(key), data, data.Length, PaddingMode.Zeros, false));
		}

		/// <summary>
		/// DES加密字符串，结果为16进制字符串
		/// </summary>
		public static string DESEnStrHex(string key, string value)
		{
			byte[] data = StringUtils.DefaultEncoding.GetBytes(value);
			return StringUtils.ByteToHexStr(DESTransform(DESKey(key), data, data.Length, PaddingMode.PKCS7, true));
		}

		/// <summary>
		/// DES解密16进制字符串
		/// </summary>
		public static string DESDeStrHex(string key, string value)
		{
			byte[] data = StringUtils.HexStrToByte(value);
			return StringUtils.DefaultEncoding.GetString(DESTransform(DESKey(key), data, data.Length, PaddingMode.PKCS7, false));
		}

		private static byte[] DESKey(string key)
		{
			// DES needs an 8-byte key, so the key string must be 8 ASCII characters or creating
			// the transform throws; non-ASCII characters become '?' bytes.
			return Encoding.ASCII.GetBytes(key);
		}

		private static byte[] DESTransform(byte[] key, byte[] data, int count, PaddingMode padding, bool encrypt)
		{
			using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
			{
				des.Padding = padding;
				using (ICryptoTransform transform = encrypt ? des.CreateEncryptor(key, key) : des.CreateDecryptor(key, key))
				{
					return transform.TransformFinalBlock(data, 0, count);
				}
			}
		}

		#endregion
	}
}
