/*
 * Compresses and decompresses GZip data between byte arrays or streams, serializes objects with
 * BinaryFormatter, and finds embedded resources by name. The byte-array GZip methods wrap their
 * buffers in MemoryStreams, and decompression goes through the stream overload.
 */
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System;

namespace Dorsavo.Utils
{
	/// <summary>
	/// 对象助手类（压缩、二进制序列化、嵌入资源）
	/// </summary>
	public static class ObjectHelper
	{
		#region GZip压缩

		/// <summary>
		/// 压缩字节数组中从offset开始的count个字节
		/// </summary>
		public static void GZipCompress(byte[] data, int offset, int count, out byte[] result)
		{
			using (MemoryStream dest = new MemoryStream())
			{
				// leaveOpen keeps dest usable; the gzip stream must be disposed before ToArray,
				// since disposing writes the final compressed block.
				using (GZipStream zip = new GZipStream(dest, CompressionMode.Compress, true))
				{
					zip.Write(data, offset, count);
				}
				result = dest.ToArray();
			}
		}

		/// <summary>
		/// 解压字节数组中从offset开始的count个字节
		/// </summary>
		public static void GZipDecompress(byte[] data, int offset, int count, out byte[] result)
		{
			using (MemoryStream source = new MemoryStream(data, offset, count))
			{
				using (MemoryStream dest = new MemoryStream())
				{
					GZipDecompress(source, dest);
					result = dest.ToArray();
				}
			}
		}

		/// <summary>
		/// 把source从当前位置起压缩写入dest
		/// </summary>
		public static void GZipCompress(Stream source, Stream dest)
		{
			using (GZipStream zip = new GZipStream(dest, CompressionMode.Compress, true))
			{
				source.CopyTo(zip);
			}
		}

		/// <summary>
		/// 把source从当前位置起解压写入dest
		/// </summary>
		public static void GZipDecompress(Stream source, Stream dest)
		{
			// Neither stream is closed; the caller owns both.
			using (GZipStream zip = new GZipStream(source, CompressionMode.Decompress, true))
			{
				zip.CopyTo(dest);
			}
		}

		#endregion

		#region 二进制序列化

		/// <summary>
		/// 把可序列化对象（如DataTable）序列化为字节数组
		/// </summary>
		public static byte[] Serialize(object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				// The object's type, and everything it references, must be marked serializable or
				// Serialize throws.
				new BinaryFormatter().Serialize(stream, obj);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// 从字节数组反序列化对象
		/// </summary>
		public static object Deserialize(byte[] bytes)
		{
			using (MemoryStream stream = new MemoryStream(bytes))
			{
				return new BinaryFormatter().Deserialize(stream);
			}
		}

		#endregion

		#region 嵌入资源

		/// <summary>
		/// 取程序集中名称为name（或以.name结尾）的嵌入资源，没有时返回null
		/// </summary>
		public static Stream GetEmbeddedResourse(Assembly assembly, string name)
		{
			foreach (string resName in assembly.GetManifestResourceNames())
			{
				// An exact name matches case-sensitively and a suffix case-insensitively. The
				// leading dot keeps 'logo.png' from matching 'xlogo.png', and the first match in
				// manifest order wins.
				if (resName == name || resName.EndsWith("." + name, StringComparison.OrdinalIgnoreCase))
				{
					return assembly.GetManifestResourceStream(resName);
				}
			}
			return null;
		}

		#endregion
	}
}
