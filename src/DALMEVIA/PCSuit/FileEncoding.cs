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

			byte[] ss;
			using (BinaryReader r = new BinaryReader(fs, System.Text.Encoding.Default)) {
				int count = (int)(fs.Length < 1000 ? fs.Length : 1000);

				ss = r.ReadBytes(count);
			}

			if (ss.Length == 0) {
				return reVal;
			}

			if (ss[0] >= 0xEF) {
				if (ss[0] == 0xEF && ss.Length > 2 && ss[1] == 0xBB && ss[2] == 0xBF) {
					reVal = System.Text.Encoding.UTF8;

				}
				else if (ss[0] == 0xFE && ss.Length > 1 && ss[1] == 0xFF) {
					reVal = System.Text.Encoding.BigEndianUnicode;

				}
				else if (ss[0] == 0xFF && ss.Length > 1 && ss[1] == 0xFE) {
					reVal = System.Text.Encoding.Unicode;

				} else {
					reVal = System.Text.Encoding.Default;
				}
			} else {

				reVal=GetNoBomType(ss, ss.Length);
			}

			return reVal;
		}

		private static System.Text.Encoding GetNoBomType(byte[] buf, int len) {
			for (int i = 0; i < len; i++) {
				byte b = buf[i];
				if (b < 0x80)//如果最高位没有1或0，就一定是ASCII字符
					continue;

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
			return System.Text.Encoding.Default;
		}
	}
}
