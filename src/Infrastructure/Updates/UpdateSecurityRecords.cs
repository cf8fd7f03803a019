/*
 * Records carrying signed update data: the envelope of four base64 strings, the publisher
 * authorization inside it, and the counters persisted between checks.
 */
namespace CallaRio.Infrastructure.Updates;

internal sealed record SignedUpdateEnvelope(string Trust, string TrustSignature, string Payload, string Signature);

internal sealed record UpdateTrust
{
    public int SchemaVersion { get; init; } = 1;
    public string Product { get; init; } = "CallaRio";
    public long Epoch { get; init; }
    public string PublisherKeyPem { get; init; } = "";
    public DateTimeOffset ExpiresAtUtc { get; init; }
    public long MinSequence { get; init; }
    public long MaxSequence { get; init; }
}

/// <summary>
/// A default instance, with schema 1 and all counters zero, is the starting state when no state
/// file exists.
/// </summary>
internal sealed record UpdateSecurityState
{
    public int SchemaVersion { get; init; } = 1;
    public long Epoch { get; init; }
    public string TrustHash { get; init; } = "";
    public long Sequence { get; init; }
    public string PayloadHash { get; init; } = "";
    public DateTimeOffset TrustedTimeUtc { get; init; }
}
