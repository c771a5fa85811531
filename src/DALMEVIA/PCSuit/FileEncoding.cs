/*
 * Guesses a text file's encoding from at most its first 1000 bytes. A byte order mark picks UTF-8,
 * big-endian UTF-16 or little-endian UTF-16. Without one, GetNoBomType judges by the first
 * non-ASCII byte, and anything undecided falls back to Encoding.Default.
 */
using System.IO;
using System.Text;

namespace DALMEVIA.PCSuit {
	class FileEncoding {
		public static Encoding GetType(string fileName) {

			using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
				return GetType(fs);
			}
		}

		private static Encoding GetType(Stream fs) {
			System.Text.Encoding reVal = System.Text.Encoding.Default;

			byte[] head;
			// Disposing the reader also closes fs, so the stream can't be reused after this call.
			using (BinaryReader r = new BinaryReader(fs, System.Text.Encoding.Default)) {
				int count = (int)(fs.Length < 1000 ? fs.Length : 1000);

				head = r.ReadBytes(count);
			}

			if (head.Length == 0) {
				return reVal;
			}

			// Every byte order mark checked here starts with 0xEF, 0xFE or 0xFF, so lower first
			// bytes go straight to the no-BOM scan.
			if (head[0] >= 0xEF) {
				if (head[0] == 0xEF && head.Length > 2 && head[1] == 0xBB && head[2] == 0xBF) {
					reVal = System.Text.Encoding.UTF8;

				}
				else if (head[0] == 0xFE && head.Length > 1 && head[1] == 0xFF) {
					reVal = System.Text.Encoding.BigEndianUnicode;

				}
				else if (head[0] == 0xFF && head.Length > 1 && head[1] == 0xFE) {
					reVal = System.Text.Encoding.Unicode;

				} else {
					reVal = System.Text.Encoding.Default;
				}
			} else {

				reVal=GetNoBomType(head, head.Length);
			}

			return reVal;
		}

		private static System.Text.Encoding GetNoBomType(byte[] buf, int len) {
			for (int i = 0; i < len; i++) {
				byte b = buf[i];
				if (b < 0x80)//如果最高位没有1或0，就一定是ASCII字符
					continue;

				// Only the first non-ASCII byte decides: E4 B8 AD gives UTF8, while a two-byte
				// lead such as C3 A9 gives Default.
				if ((b & 0xF0) == 0xE0) {
					//%1110XXXX 二、三、四字节符号
					// A lead byte cut off at the end of the sample can't be checked.
					if (i + 2 >= len)
						break;
					i++;
					b = buf[i];
					if ((b & 0xc0) == 0x80) {
						//%10XXXXXX
						i++;
						b = buf[i];
						if ((b & 0xc0) != 0x80) {
							return System.Text.Encoding.Default;
						} else
							return System.Text.Encoding.UTF8;

					} else return System.Text.Encoding.Default;
				} else
					return System.Text.Encoding.Default;
			}
			// All-ASCII samples, and three-byte leads too near the end of the sample to check,
			// reach here.
			return System.Text.Encoding.Default;
		}
	}
}
