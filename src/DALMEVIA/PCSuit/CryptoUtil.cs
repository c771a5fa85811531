/*
 * Hashing and random helpers built on SHA-256: every hash path ends in a SHA256 ComputeHash call
 * over a byte range or a stream, and the hex variants pass the 32-byte digest through
 * ByteArrayToHexString. The Verify methods compare an expected hash with a freshly computed one
 * and report a mismatch only by throwing, so a normal return means the hashes matched.
 */
using System;
using System.IO;
using System.Security.Cryptography;
namespace DALMEVIA.PCSuit {
	public static class CryptoUtil {
		/// <summary>
		/// Returns nBytes bytes from the cryptographic random generator; zero gives an empty array.
		/// </summary>
		public static byte[] CryptGenRandom(int nBytes) {
			byte[] data = new byte[nBytes];
			RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();
			random.GetBytes(data);
			return data;
		}

		public static string GetStreamHashAsHexString(Stream stream) {
			return ByteArrayToHexString(GetStreamHash(stream));
		}

		/// <summary>
		/// Reads the stream from its current position to the end, so a stream that is already
		/// partly read hashes only the rest.
		/// </summary>
		public static byte[] GetStreamHash(Stream stream) {
			SHA256 sha256 = new SHA256Managed();
			byte[] h = sha256.ComputeHash(stream);
			return h;
		}

		public static string GetFileHashAsHexString(string filePath) {
			return ByteArrayToHexString(GetFileHash(filePath));
		}

		public static byte[] GetFileHash(string filePath) {
			FileInfo fi = new FileInfo(filePath);
			// A zero-length file is hashed as an empty array without opening it; SHA-256 of no
			// bytes gives the same digest either way.
			if (fi.Length == 0) {
				return ComputeHashData(new byte[0]);
			}
			using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				return GetStreamHash(fs);
			}
		}

		public static void VerifyFileHash(string hexStringHash, Stream stream) {
			VerifyHash(hexStringHash, GetStreamHashAsHexString(stream));
		}

		public static void VerifyFileHash(string hexStringHash, string filePath) {
			VerifyHash(hexStringHash, GetFileHashAsHexString(filePath));
		}

		/// <summary>
		/// Compares case-insensitively, so "0aff" matches the "0AFF" produced by
		/// ByteArrayToHexString; any other difference throws InvalidStringHashException carrying
		/// both values.
		/// </summary>
		public static void VerifyHash(string hashA, string hashB) {
			if (String.Compare(hashA, hashB, StringComparison.OrdinalIgnoreCase) != 0) {
				throw new InvalidStringHashException(hashA, hashB);
			}
		}

		/// <summary>
		/// Throws ArgumentException on a length mismatch before comparing; otherwise it stops at
		/// the first differing byte and passes its index, e.g. 3 when bytes 0 to 2 agree.
		/// </summary>
		public static void VerifyHash(byte[] hashA, byte[] hashB) {
			if (hashA.Length != hashB.Length) {
				throw new ArgumentException("Hashes are of different length.");
			}

			for (int i = 0; i < hashA.Length; ++i) {
				if (hashA[i] != hashB[i]) {
					throw new InvalidBinaryHashException(hashA, hashB, i);
				}
			}
		}

		public static byte[] ComputeHashData(byte[] data) {
			return ComputeHashData(data, 0, data.Length);
		}

		public static byte[] ComputeHashData(byte[] data, int offset, int length) {
			SHA256Managed sha256 = new SHA256Managed();
			byte[] h = sha256.ComputeHash(data, offset, length);
			return h;
		}

		public static byte[] ComputeHashData(Stream stream) {
			SHA256Managed sha256 = new SHA256Managed();
			byte[] h = sha256.ComputeHash(stream);
			return h;
		}

		public static byte[] ComputeHashAsByteArray(byte[] data) {
			return ComputeHashAsByteArray(data, data.Length);
		}

		/// <summary>
		/// Hashes only the first dataSize bytes; a dataSize above data.Length makes ComputeHash
		/// throw.
		/// </summary>
		public static byte[] ComputeHashAsByteArray(byte[] data, int dataSize) {
			return new SHA256Managed().ComputeHash(data, 0, dataSize);
		}

		/// <summary>
		/// BitConverter writes "0A-FF"; removing the dashes gives uppercase "0AFF", two characters
		/// per byte, or 64 for a SHA-256 digest.
		/// </summary>
		public static string ByteArrayToHexString(byte[] data) {
			return BitConverter.ToString(data).Replace("-", "");
		}

		public static string ComputeHashAsBase64String(byte[] data) {
			return Convert.ToBase64String(ComputeHashData(data));
		}

		public static string ComputeHashAsHexString(Stream stream) {
			return ByteArrayToHexString(ComputeHashData(stream));
		}

		public static string ComputeHashAsHexString(byte[] data) {
			return ByteArrayToHexString(ComputeHashData(data));
		}

		public static string ComputeHashAsHexString(byte[] data, int offset, int length) {
			return ByteArrayToHexString(ComputeHashData(data, offset, length));
		}
	};
}
