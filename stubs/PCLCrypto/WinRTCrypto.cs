// Stand-in for PCLCrypto (not served by any registry here). Only what DiskDataStore calls:
// WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(HashAlgorithm.Sha1).HashData(bytes), computed by
// System.Security.Cryptography.
using System;

namespace PCLCrypto
{
    /// <summary>
    /// Only Sha1 is defined in this stub, whereas PCLCrypto's HashAlgorithm also names other
    /// algorithms such as Md5 and Sha256.
    /// </summary>
    public enum HashAlgorithm
    {
        Sha1
    }

    public static class WinRTCrypto
    {
        public static HashAlgorithmProviderFactory HashAlgorithmProvider { get; } = new HashAlgorithmProviderFactory();
    }

    public sealed class HashAlgorithmProviderFactory
    {
        internal HashAlgorithmProviderFactory()
        {
        }

        public HashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm)
        {
            switch (algorithm)
            {
                case HashAlgorithm.Sha1:
                    return new HashAlgorithmProvider(System.Security.Cryptography.SHA1.Create);
                default:
                    throw new NotSupportedException(algorithm.ToString());
            }
        }
    }

    public sealed class HashAlgorithmProvider
    {
        private readonly Func<System.Security.Cryptography.HashAlgorithm> _create;

        internal HashAlgorithmProvider(Func<System.Security.Cryptography.HashAlgorithm> create)
        {
            _create = create;
        }

        /// <summary>The digest of the whole of data.</summary>
        public byte[] HashData(byte[] data)
        {
            using (var algorithm = _create())
            {
                return algorithm.ComputeHash(data);
            }
        }
    }
}
