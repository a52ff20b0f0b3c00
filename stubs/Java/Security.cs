// Stand-in for Java.Security.MessageDigest (Mono.Android): backed by the .NET hash algorithms.
using System.Security.Cryptography;

namespace Java.Security
{
    public sealed class MessageDigest : Java.Lang.Object
    {
        private readonly IncrementalHash hash;

        private MessageDigest(IncrementalHash hash) { this.hash = hash; }

        /// <summary>
        /// Only SHA-1, SHA-256 and MD5 exist here, with hyphens and case ignored; Java also offers
        /// SHA-384 and SHA-512, which this stub rejects.
        /// </summary>
        public static MessageDigest GetInstance(string algorithm) => new MessageDigest(algorithm.Replace("-", "").ToUpperInvariant() switch
        {
            "SHA1" => IncrementalHash.CreateHash(HashAlgorithmName.SHA1),
            "SHA256" => IncrementalHash.CreateHash(HashAlgorithmName.SHA256),
            "MD5" => IncrementalHash.CreateHash(HashAlgorithmName.MD5),
            _ => throw new NoSuchAlgorithmException(algorithm),
        });

        public void Update(byte[] input) => hash.AppendData(input);

        public byte[] Digest() => hash.GetHashAndReset();
    }

    public class NoSuchAlgorithmException : Java.Lang.Throwable
    {
        public NoSuchAlgorithmException(string message) : base(message) { }
    }
}
