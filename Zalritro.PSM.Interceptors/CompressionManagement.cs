/*
 * Converts a string to Base64 text of its gzip-compressed UTF-8 bytes, and back. The public
 * extension methods only handle Base64, while the private Zip and Unzip helpers do the stream
 * work. The synchronous versions block on those helpers' tasks.
 */
using Obvivan.Logging;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
namespace Zalritro.PSM.Interceptors
{
	public static class CompressionManagement
	{
		[GeneralLogginigAspect]
		public static string Compress(this string value)
		{
			// Blocking on .Result means any failure in Zip surfaces wrapped in an
			// AggregateException rather than as the original exception.
			byte[] inArray = CompressionManagement.Zip(value).Result;
			return Convert.ToBase64String(inArray);
		}

		[GeneralLogginigAspect]
		public static async Task<string> CompressAsync(this string value)
		{
			byte[] result = await CompressionManagement.Zip(value).ConfigureAwait(false);
			return Convert.ToBase64String(result);
		}

		[GeneralLogginigAspect]
		public static string Decompress(this string value)
		{
			// Convert.FromBase64String throws FormatException when the input is not valid Base64.
			byte[] bytes = Convert.FromBase64String(value);
			return CompressionManagement.Unzip(bytes).Result;
		}

		[GeneralLogginigAspect]
		public static async Task<string> DecompressAsync(this string value)
		{
			byte[] bytes = Convert.FromBase64String(value);
			return await CompressionManagement.Unzip(bytes).ConfigureAwait(false);
		}

		[GeneralLogginigAspect]
		private static async Task<byte[]> Zip(string str)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(str);
			byte[] result;
			using (MemoryStream inputStream = new MemoryStream(bytes))
			{
				using (MemoryStream outputStream = new MemoryStream())
				{
					using (GZipStream gzipStream = new GZipStream(outputStream, CompressionMode.Compress))
					{
						await inputStream.CopyToAsync(gzipStream).ConfigureAwait(false);
					}
					// ToArray is called only after the GZipStream is disposed, because disposal
					// writes its final block and footer into outputStream; reading earlier would
					// give truncated data.
					result = outputStream.ToArray();
				}
			}
			return result;
		}

		[GeneralLogginigAspect]
		private static async Task<string> Unzip(byte[] bytes)
		{
			string result;
			using (MemoryStream inputStream = new MemoryStream(bytes))
			{
				using (MemoryStream outputStream = new MemoryStream())
				{
					using (GZipStream decompressionStream = new GZipStream(inputStream, CompressionMode.Decompress))
					{
						await decompressionStream.CopyToAsync(outputStream).ConfigureAwait(false);
					}
					result = Encoding.UTF8.GetString(outputStream.ToArray());
				}
			}
			return result;
		}
	}
}
