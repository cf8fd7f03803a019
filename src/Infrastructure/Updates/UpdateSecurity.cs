/*
 * Verifies signed update metadata and keeps anti-rollback state between checks. An envelope
 * carries a trust document signed with the root key, and a payload signed with the publisher key
 * that the trust document names. Validate checks both signatures, then checks product, expiry,
 * ranges and monotonic counters against the previously stored state. UpdateSecurityStore
 * serializes access across processes with a named mutex. It reads the stored state, validates the
 * envelope, and writes the new state through a temporary file before returning the manifest.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
namespace CallaRio.Infrastructure.Updates;
internal static class UpdateSecurity
{ internal static readonly JsonSerializerOptions Json=new(){PropertyNameCaseInsensitive=true};
 internal static T Read<T>(byte[] bytes)=>JsonSerializer.Deserialize<T>(bytes,Json)??throw new InvalidDataException("Missing update metadata.");
 /// <summary>
 /// Keys below 2048 bits are rejected; signatures must be RSA-PSS over SHA-256.
 /// </summary>
 internal static void Verify(byte[] bytes,byte[] signature,string key){using var rsa=RSA.Create();rsa.ImportFromPem(key);if(rsa.KeySize<2048||!rsa.VerifyData(bytes,signature,HashAlgorithmName.SHA256,RSASignaturePadding.Pss))throw new CryptographicException("Invalid update signature.");}
 internal static (UpdateManifest Manifest,UpdateSecurityState State) Validate(byte[] envelopeBytes,string rootKey,UpdateSecurityState previous,DateTimeOffset now){
  // The 64 KiB cap is checked before any decoding or parsing.
  if(envelopeBytes.Length>64*1024)throw new InvalidDataException("Update envelope too large.");
  var envelope=Read<SignedUpdateEnvelope>(envelopeBytes);var trustBytes=Convert.FromBase64String(envelope.Trust);Verify(trustBytes,Convert.FromBase64String(envelope.TrustSignature),rootKey);var trust=Read<UpdateTrust>(trustBytes);var payloadBytes=Convert.FromBase64String(envelope.Payload);Verify(payloadBytes,Convert.FromBase64String(envelope.Signature),trust.PublisherKeyPem);var manifest=Read<UpdateManifest>(payloadBytes);
  // Trusted time never moves backwards. If the clock reads earlier than the stored time, the
  // stored time is used, so setting the clock back cannot make an expired record current again.
  var trustHash=Convert.ToHexString(SHA256.HashData(trustBytes));var payloadHash=Convert.ToHexString(SHA256.HashData(payloadBytes));var trustedNow=now>previous.TrustedTimeUtc?now:previous.TrustedTimeUtc;
  // Within one epoch the trust document must hash identically. A higher epoch may bring a new
  // trust document, but a lower epoch is rejected.
  if(trust.SchemaVersion!=1||trust.Product!="CallaRio"||trust.Epoch<=0||trust.Epoch<previous.Epoch||trust.MinSequence<=0||trust.MaxSequence<trust.MinSequence||trust.ExpiresAtUtc<=trustedNow||(trust.Epoch==previous.Epoch&&previous.TrustHash!=trustHash))throw new InvalidDataException("Expired, revoked or inconsistent publisher authorization.");
  // Publication may be at most 5 minutes ahead of trusted time. The manifest must expire after it
  // was published and no later than its trust document. Size must lie between 1 byte and 4 GiB,
  // and the hash must be 64 hex characters.
  if(manifest.SchemaVersion!=2||manifest.Product!="CallaRio"||manifest.Runtime!="win-x64"||manifest.PackageKind!="single-exe"||manifest.Sequence<trust.MinSequence||manifest.Sequence>trust.MaxSequence||manifest.PublishedAtUtc>trustedNow.AddMinutes(5)||manifest.PublishedAtUtc==default||manifest.ExpiresAtUtc<=trustedNow||manifest.ExpiresAtUtc<=manifest.PublishedAtUtc||manifest.ExpiresAtUtc>trust.ExpiresAtUtc||manifest.Size<=0||manifest.Size>4L*1024*1024*1024||manifest.Sha256.Length!=64||!manifest.Sha256.All(Uri.IsHexDigit)||manifest.Notes==null)throw new InvalidDataException("Invalid or expired update metadata.");
  UpdateService.ParseVersion(manifest.Version);UpdateService.RequireHttps(manifest.DownloadUrl);
  // Example: stored epoch 3, sequence 10. Epoch 3 with sequence 9 is rejected, and sequence 10
  // passes only with the same payload hash. Epoch 4 skips this check and is limited only by its
  // MinSequence..MaxSequence range.
  if(trust.Epoch==previous.Epoch&&(manifest.Sequence<previous.Sequence||(manifest.Sequence==previous.Sequence&&payloadHash!=previous.PayloadHash)))throw new InvalidDataException("Update rollback or release sequence reuse detected.");
  // The raw envelope is attached to the manifest so it can later be passed to the updater request.
  return (manifest with{Envelope=envelopeBytes},new UpdateSecurityState{Epoch=trust.Epoch,TrustHash=trustHash,Sequence=manifest.Sequence,PayloadHash=payloadHash,TrustedTimeUtc=trustedNow});
 }
}
sealed class UpdateSecurityStore
{ private readonly string _path; public UpdateSecurityStore(string path)=>_path=Path.GetFullPath(path);
 public UpdateManifest Accept(byte[] envelope,string key)
 {
  // The mutex name comes from a hash of the upper-cased full path, so processes in the session
  // using the same state file share one lock. An abandoned mutex counts as acquired.
  using var mutex=new Mutex(false,@"Local\CallaRio.UpdateSecurity."+Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(_path.ToUpperInvariant()))));bool locked;try{locked=mutex.WaitOne(TimeSpan.FromSeconds(10));}catch(AbandonedMutexException){locked=true;}if(!locked)throw new IOException("Update security state is busy.");
  try
  {
   var existing=File.Exists(_path);var state=existing?UpdateSecurity.Read<UpdateSecurityState>(File.ReadAllBytes(_path)):new UpdateSecurityState();
   // A missing file starts from the default state. An existing one must hold a nonzero epoch and
   // sequence, a trusted time, and two 64-character hex hashes.
   if(state.SchemaVersion!=1||state.Epoch<0||state.Sequence<0||(existing&&(state.Epoch==0||state.Sequence==0||state.TrustedTimeUtc==default||state.TrustHash.Length!=64||!state.TrustHash.All(Uri.IsHexDigit)||state.PayloadHash.Length!=64||!state.PayloadHash.All(Uri.IsHexDigit))))throw new InvalidDataException("Invalid update security state.");
   var result=UpdateSecurity.Validate(envelope,key,state,DateTimeOffset.UtcNow);Directory.CreateDirectory(Path.GetDirectoryName(_path)!);var temp=_path+"."+Guid.NewGuid().ToString("N");
   // State goes to a unique temporary file, is flushed to disk and then moved over the old file.
   // The finally removes the temporary file if the move did not happen.
   try
   {using(var output=new FileStream(temp,FileMode.CreateNew,FileAccess.Write,FileShare.None)){output.Write(JsonSerializer.SerializeToUtf8Bytes(result.State));output.Flush(true);}File.Move(temp,_path,true);}
   finally{if(File.Exists(temp))File.Delete(temp);}
   return result.Manifest;
  }
  finally{mutex.ReleaseMutex();}
 }
}
