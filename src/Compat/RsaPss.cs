using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using BigInteger = Org.BouncyCastle.Math.BigInteger;

namespace CallaRio;

/// <summary>
/// The RSA that RSA.Create() returns: verifies the PSS signatures that Mono's and .NET Framework
/// 4.8's default RSA refuse, with only the members the update check calls.
/// </summary>
public sealed class RsaPss : RSA
{
    private RSAParameters _key;

    [ModuleInitializer]
    internal static void Register() => CryptoConfig.AddAlgorithm(typeof(RsaPss), "RSA", "System.Security.Cryptography.RSA");

    public override void ImportParameters(RSAParameters parameters)
    {
        _key = parameters;
        KeySizeValue = parameters.Modulus.Length * 8;
    }

    public override RSAParameters ExportParameters(bool includePrivateParameters) => _key;

    protected override byte[] HashData(byte[] data, int offset, int count, HashAlgorithmName hashAlgorithm) =>
        HashAlgorithm.Create(hashAlgorithm.Name)!.ComputeHash(data, offset, count);

    public override bool VerifyHash(byte[] hash, byte[] signature, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding)
    {
        if (padding != RSASignaturePadding.Pss)
        {
            throw new CryptographicException("Only PSS padding is supported.");
        }

        // The salt is as long as the hash.
        var verifier = PssSigner.CreateRawSigner(new RsaEngine(), DigestUtilities.GetDigest(hashAlgorithm.Name));
        verifier.Init(false, new RsaKeyParameters(false, new BigInteger(1, _key.Modulus), new BigInteger(1, _key.Exponent)));
        verifier.BlockUpdate(hash, 0, hash.Length);
        return verifier.VerifySignature(signature);
    }
}
