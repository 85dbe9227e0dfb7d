// Stand-in for Unity's UnityEngine.ImageConversion (EncodeToPNG / EncodeToJPG / LoadImage) with a small real PNG writer and reader. Written from how src/ calls it.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public static class ImageConversion
	{
		public static byte[] EncodeToPNG(this Texture2D tex)
		{
			if (tex == null) return null;
			int w = tex.width, h = tex.height;
			var raw = new byte[h * (1 + w * 4)];
			int o = 0;
			// PNG rows run top to bottom; texture rows run bottom to top.
			for (int y = h - 1; y >= 0; y--)
			{
				raw[o++] = 0;
				for (int x = 0; x < w; x++)
				{
					Color32 c = tex.GetPixel(x, y);
					raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a;
				}
			}
			using var ms = new MemoryStream();
			ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var ihdr = new byte[13];
			WriteBE(ihdr, 0, w);
			WriteBE(ihdr, 4, h);
			// The stub always writes colour type 6 at 8 bits per channel, so every PNG it makes
			// carries an alpha channel. Unity's EncodeToPNG leaves alpha out for RGB24 textures.
			ihdr[8] = 8; ihdr[9] = 6;
			WriteChunk(ms, "IHDR", ihdr);
			using (var z = new MemoryStream())
			{
				using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
				WriteChunk(ms, "IDAT", z.ToArray());
			}
			WriteChunk(ms, "IEND", new byte[0]);
			return ms.ToArray();
		}

		// No JPEG codec here: the image is written losslessly as PNG, which LoadImage reads back.
		public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToPNG(tex);

		// Reads 8-bit greyscale/RGB/RGBA PNG data (non-interlaced) into the texture, resizing it.
		public static bool LoadImage(this Texture2D tex, byte[] data)
		{
			// JPEG bytes fail this signature test and return false here, and palette PNGs fail the
			// colour-type check below. Unity's LoadImage decodes both.
			if (tex == null || data == null || data.Length < 8 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71) return false;
			try
			{
				int pos = 8, w = 0, h = 0, colorType = 0, bitDepth = 0, interlace = 0;
				var idat = new MemoryStream();
				while (pos + 8 <= data.Length)
				{
					int len = ReadBE(data, pos);
					string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
					int body = pos + 8;
					if (type == "IHDR")
					{
						w = ReadBE(data, body); h = ReadBE(data, body + 4);
						bitDepth = data[body + 8]; colorType = data[body + 9]; interlace = data[body + 12];
					}
					else if (type == "IDAT") idat.Write(data, body, len);
					else if (type == "IEND") break;
					pos = body + len + 4;
				}
				int channels = colorType == 6 ? 4 : colorType == 2 ? 3 : colorType == 0 ? 1 : colorType == 4 ? 2 : 0;
				if (w <= 0 || h <= 0 || bitDepth != 8 || channels == 0 || interlace != 0) return false;
				idat.Position = 0;
				byte[] raw;
				using (var zs = new ZLibStream(idat, CompressionMode.Decompress))
				using (var outMs = new MemoryStream())
				{
					zs.CopyTo(outMs);
					raw = outMs.ToArray();
				}
				int stride = w * channels;
				var prev = new byte[stride];
				var cur = new byte[stride];
				tex.Resize(w, h);
				int r = 0;
				for (int row = 0; row < h; row++)
				{
					int filter = raw[r++];
					Array.Copy(raw, r, cur, 0, stride);
					r += stride;
					for (int i = 0; i < stride; i++)
					{
						int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
						int add = filter switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => 0 };
						cur[i] = (byte)(cur[i] + add);
					}
					int y = h - 1 - row;
					for (int x = 0; x < w; x++)
					{
						int p = x * channels;
						Color32 col = channels switch
						{
							4 => new Color32(cur[p], cur[p + 1], cur[p + 2], cur[p + 3]),
							3 => new Color32(cur[p], cur[p + 1], cur[p + 2], 255),
							2 => new Color32(cur[p], cur[p], cur[p], cur[p + 1]),
							_ => new Color32(cur[p], cur[p], cur[p], 255),
						};
						tex.SetPixel(x, y, col);
					}
					var t = prev; prev = cur; cur = t;
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			if (pa <= pb && pa <= pc) return a;
			return pb <= pc ? b : c;
		}

		static void WriteBE(byte[] b, int o, int v)
		{
			b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
		}

		static int ReadBE(byte[] b, int o) => (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3];

		static void WriteChunk(Stream s, string type, byte[] body)
		{
			var len = new byte[4];
			WriteBE(len, 0, body.Length);
			s.Write(len, 0, 4);
			var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
			s.Write(typeBytes, 0, 4);
			s.Write(body, 0, body.Length);
			uint crc = Crc(Crc(0xFFFFFFFFu, typeBytes), body) ^ 0xFFFFFFFFu;
			var crcBytes = new byte[4];
			WriteBE(crcBytes, 0, (int)crc);
			s.Write(crcBytes, 0, 4);
		}

		static uint[] crcTable;

		static uint Crc(uint crc, byte[] bytes)
		{
			if (crcTable == null)
			{
				var t = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					t[n] = c;
				}
				crcTable = t;
			}
			foreach (byte b in bytes) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc;
		}
	}
}
