/*
 * Exception types that carry two mismatched hash values, as strings or as byte arrays with an
 * index.
 */
using System;

namespace DALMEVIA.PCSuit {
    public class InvalidHashException : Exception {
    }

    public class InvalidStringHashException : InvalidHashException {
        public string HashA;

        public String HashB;

        public InvalidStringHashException(String hashA, String hashB) {
            HashA = hashA;
            HashB = hashB;
        }
    }

    /// <summary>
    /// Derives from Exception directly, so a catch for InvalidHashException does not catch it.
    /// </summary>
    public class InvalidBinaryHashException : Exception {
        public int Index;

        public byte[] HashA;

        public byte[] HashB;

        public InvalidBinaryHashException(byte[] hashA, byte[] hashB, int index) {
            Index = index;
            HashA = hashA;
            HashB = hashB;
        }
    }
}
