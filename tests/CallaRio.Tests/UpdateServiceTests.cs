/*
 * Runs UpdateService against a fake server. A Handler answers requests for .exe paths with the
 * package bytes and every other request with the current _envelope serialized as JSON, read at
 * request time so a test can swap it between checks. Publish builds a two-level envelope: a trust
 * document signed with Root names Publisher's public key and a sequence window, and the manifest
 * payload is signed with Publisher. The service is given only Root's PEM public key.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CallaRio.Infrastructure.Updates;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace CallaRio.Tests;

/// <summary>
/// Check and download through UpdateService, with keys and signed envelopes made here and the
/// server played by a message handler.
/// </summary>
public sealed class UpdateServiceTests : IDisposable
{
    /// <summary>
    /// These are static, so the two 2048-bit RSA pairs are generated once for the whole class.
    /// </summary>
    private static readonly AsymmetricCipherKeyPair Root = NewKey(), Publisher = NewKey();
    private readonly DateTimeOffset _trustExpires = DateTimeOffset.UtcNow.AddDays(30);
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "callario-updates-" + Guid.NewGuid().ToString("N"));
    private readonly byte[] _package = Guid.NewGuid().ToByteArray();
    private SignedUpdateEnvelope? _envelope;

    public void Dispose()
    {
        if (Directory.Exists(_dir)) Directory.Delete(_dir, recursive: true);
    }

    [Fact]
    public async Task Signed_release_is_checked_and_downloaded_with_its_hash()
    {
        _envelope = Publish(1);
        using var service = Service();

        var manifest = await service.CheckAsync(CancellationToken.None);
        var download = await service.DownloadAsync(manifest, new Progress<float>(), CancellationToken.None);

        Assert.Equal("9.1", manifest.Version);
        // Hex returns the uppercase hex of the SHA-256 hash, not of the bytes themselves, so this
        // checks the downloaded file against the manifest hash.
        Assert.Equal(manifest.Sha256, Hex(File.ReadAllBytes(download.Path)));
    }

    [Fact]
    public async Task Tampered_payload_signature_is_refused()
    {
        var envelope = Publish(1);
        var signature = Convert.FromBase64String(envelope.Signature);
        // Flipping a single bit of the payload signature must be enough for CheckAsync to refuse
        // the envelope.
        signature[10] ^= 1;
        _envelope = envelope with { Signature = Convert.ToBase64String(signature) };
        using var service = Service();

        var error = await Assert.ThrowsAsync<CryptographicException>(() => service.CheckAsync(CancellationToken.None));
        Assert.Equal("Invalid update signature.", error.Message);
    }

    [Fact]
    public async Task Lower_sequence_after_a_higher_one_is_refused()
    {
        using var service = Service();
        _envelope = Publish(2);
        // The same service instance first accepts sequence 2; sequence 1 afterwards must then fail
        // as a rollback.
        await service.CheckAsync(CancellationToken.None);
        _envelope = Publish(1);

        var error = await Assert.ThrowsAsync<InvalidDataException>(() => service.CheckAsync(CancellationToken.None));
        Assert.Contains("rollback", error.Message);
    }

    private UpdateService Service() => new("https://updates.test/update.json", Pem(Root),
        new Handler(uri => uri.AbsolutePath.EndsWith(".exe") ? _package : JsonSerializer.SerializeToUtf8Bytes(_envelope)), _dir);

    private SignedUpdateEnvelope Publish(long sequence)
    {
        var now = DateTimeOffset.UtcNow;
        // Trust epoch 1 allows sequences 1 to 10 until 30 days after the test instance was built,
        // and the sequences 1 and 2 used here fall inside that window.
        var trust = JsonSerializer.SerializeToUtf8Bytes(new UpdateTrust
        { Epoch = 1, PublisherKeyPem = Pem(Publisher), ExpiresAtUtc = _trustExpires, MinSequence = 1, MaxSequence = 10 });
        var payload = JsonSerializer.SerializeToUtf8Bytes(new UpdateManifest
        {
            Sequence = sequence, PublishedAtUtc = now, ExpiresAtUtc = now.AddDays(1), Version = "9.1",
            DownloadUrl = "https://updates.test/CallaRio.exe", Size = _package.Length, Sha256 = Hex(_package),
        });
        // The arguments are, in order: the trust bytes, Root's signature over them, the payload
        // bytes, and Publisher's signature over them, with the first and third in Base64.
        return new(Convert.ToBase64String(trust), Sign(Root, trust), Convert.ToBase64String(payload), Sign(Publisher, payload));
    }

    private static AsymmetricCipherKeyPair NewKey()
    {
        var generator = new RsaKeyPairGenerator();
        generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
        return generator.GenerateKeyPair();
    }

    private static string Pem(AsymmetricCipherKeyPair key)
    {
        using var writer = new StringWriter();
        new PemWriter(writer).WriteObject(key.Public);
        return writer.ToString();
    }

    private static string Sign(AsymmetricCipherKeyPair key, byte[] bytes)
    {
        // The signer uses RSA-PSS with SHA-256 and a 32-byte salt, and the service has to verify
        // signatures made this way.
        var signer = new PssSigner(new RsaEngine(), new Sha256Digest(), 32);
        signer.Init(true, key.Private);
        signer.BlockUpdate(bytes, 0, bytes.Length);
        return Convert.ToBase64String(signer.GenerateSignature());
    }

    private static string Hex(byte[] bytes) => BitConverter.ToString(SHA256.Create().ComputeHash(bytes)).Replace("-", "");

    private sealed class Handler(Func<Uri, byte[]> reply) : HttpMessageHandler
    {
        /// <summary>
        /// Each response carries the default 200 OK status.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage { Content = new ByteArrayContent(reply(request.RequestUri)) });
    }
}
