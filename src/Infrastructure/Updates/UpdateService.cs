/*
 * Fetches an update manifest over HTTPS, capped at 64 KiB, and passes its bytes with the public
 * key to the security store, which returns the manifest. It then downloads the referenced
 * executable into a uniquely named partial file, hashing and counting bytes as they arrive, and
 * renames the file only once size and SHA-256 both match. DownloadAsync refuses a manifest without
 * Envelope bytes, so CheckAsync comes first. A finished download can be queued in a static field
 * and launched later, after the file is hashed again.
 */
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace CallaRio.Infrastructure.Updates;
internal sealed class UpdateService:IDisposable
{
 private readonly HttpClient _http;private readonly Uri _manifestUri;private readonly string _publicKey;private readonly string _downloadDirectory;private readonly UpdateSecurityStore _security;
 public static Version CurrentVersion=>typeof(UpdateService).Assembly.GetName().Version??new Version(1,0,0,0);
 /// <summary>
 /// The default handler does not follow redirects, so every request stays on the URL it was given.
 /// The 30-minute timeout covers the large download, and the security store's file lives inside the
 /// download directory.
 /// </summary>
 public UpdateService(string manifestUrl,string publicKey,HttpMessageHandler? handler=null,string? downloadDirectory=null){_manifestUri=RequireHttps(manifestUrl);_publicKey=publicKey;_http=new HttpClient(handler??new HttpClientHandler{AllowAutoRedirect=false}){Timeout=TimeSpan.FromMinutes(30)};_http.DefaultRequestHeaders.UserAgent.ParseAdd("CallaRio/"+CurrentVersion);_downloadDirectory=downloadDirectory??Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"CallaRio","Updates");_security=new(Path.Combine(_downloadDirectory,"security.json"));}
 internal static Uri RequireHttps(string value){if(!Uri.TryCreate(value,UriKind.Absolute,out var uri)||uri.Scheme!=Uri.UriSchemeHttps||!string.IsNullOrEmpty(uri.UserInfo)||!string.IsNullOrEmpty(uri.Fragment))throw new InvalidDataException("HTTPS URL required.");return uri;}
 internal static Version ParseVersion(string value){if(!Version.TryParse(value,out var parsed)||value.Any(c=>!char.IsAsciiDigit(c)&&c!='.'))throw new InvalidDataException("Invalid release version.");return new(parsed.Major,parsed.Minor,Math.Max(0,parsed.Build),Math.Max(0,parsed.Revision));}
 public static bool IsNewer(string version,Version current)=>ParseVersion(version)>ParseVersion(current.ToString());
 private async Task<byte[]> GetLimitedAsync(Uri uri,int limit,CancellationToken cancellation)
 {
  // A declared Content-Length over the limit fails before any body is read. When the header is
  // absent, the streaming loop below enforces the cap instead.
  using var response=await _http.GetAsync(uri,HttpCompletionOption.ResponseHeadersRead,cancellation);response.EnsureSuccessStatusCode();if(response.Content.Headers.ContentLength>limit)throw new InvalidDataException("Update metadata too large.");
  // The check runs before each write, so a body of exactly limit bytes passes and limit+1 throws.
  using var stream=await response.Content.ReadAsStreamAsync(cancellation);using var output=new MemoryStream();var buffer=new byte[4096];int read;while((read=await stream.ReadAsync(buffer,cancellation))>0){if(output.Length+read>limit)throw new InvalidDataException("Update metadata too large.");output.Write(buffer,0,read);}return output.ToArray();
 }
 /// <summary>
 /// The 30-second timeout is linked to the caller's token, so either one cancels the request.
 /// </summary>
 public async Task<UpdateManifest> CheckAsync(CancellationToken cancellation){using var timeout=CancellationTokenSource.CreateLinkedTokenSource(cancellation);timeout.CancelAfter(TimeSpan.FromSeconds(30));return _security.Accept(await GetLimitedAsync(_manifestUri,64*1024,timeout.Token),_publicKey);}
 public async Task<DownloadedUpdate> DownloadAsync(UpdateManifest manifest,IProgress<float> progress,CancellationToken cancellation)
 {
  // Re-accepts the stored envelope and throws only if the result differs in version, hash, size or
  // URL.
  if(manifest.Envelope==null)throw new InvalidDataException("Check the signed update before downloading.");var verified=_security.Accept(manifest.Envelope,_publicKey);if(verified!=manifest&&(verified.Version!=manifest.Version||verified.Sha256!=manifest.Sha256||verified.Size!=manifest.Size||verified.DownloadUrl!=manifest.DownloadUrl))throw new InvalidDataException("Update metadata changed.");
  Directory.CreateDirectory(_downloadDirectory);var target=Path.Combine(_downloadDirectory,Guid.NewGuid().ToString("N")+"-CallaRio.exe");var partial=target+".partial";
  try
  {
   using(var response=await _http.GetAsync(RequireHttps(manifest.DownloadUrl),HttpCompletionOption.ResponseHeadersRead,cancellation))
   {
    // A header length different from Size fails early. A missing header is checked later against
    // the byte count.
    response.EnsureSuccessStatusCode();if(response.Content.Headers.ContentLength is { } length&&length!=manifest.Size)throw new InvalidDataException("Update size mismatch.");
    using var source=await response.Content.ReadAsStreamAsync(cancellation);using var output=new FileStream(partial,FileMode.CreateNew,FileAccess.Write,FileShare.None,81920,true);using var hash=IncrementalHash.CreateHash(HashAlgorithmName.SHA256);var buffer=new byte[81920];long total=0;int read;
    // Bytes beyond Size abort at once. Progress is a fraction, e.g. 25,000,000 of 100,000,000
    // bytes reports 0.25.
    while((read=await source.ReadAsync(buffer,cancellation))>0){total+=read;if(total>manifest.Size)throw new InvalidDataException("Update size mismatch.");hash.AppendData(buffer,0,read);await output.WriteAsync(buffer.AsMemory(0,read),cancellation);progress.Report((float)((double)total/manifest.Size));}
    // FromHexString throws on malformed hex. The fixed-time compare checks every byte regardless
    // of where a mismatch occurs.
    if(total!=manifest.Size||!CryptographicOperations.FixedTimeEquals(hash.GetHashAndReset(),Convert.FromHexString(manifest.Sha256)))throw new InvalidDataException("Update checksum mismatch.");
    await output.FlushAsync(cancellation);
   }
   // The move happens after the using block has closed the output file. On any failure, the
   // finally block removes the partial file.
   cancellation.ThrowIfCancellationRequested();File.Move(partial,target);return new(target,manifest);
  }
  finally{if(File.Exists(partial))File.Delete(partial);}
 }
 private static DownloadedUpdate? _queuedInstaller;
 public static void QueueInstaller(DownloadedUpdate update)=>_queuedInstaller=update;
 /// <summary>
 /// The queue is cleared before checking, so a failed check is not retried. The stream stays open
 /// with read-only sharing until Launch returns, blocking writers while the installer starts.
 /// </summary>
 public static void LaunchQueuedInstaller(){var update=_queuedInstaller;_queuedInstaller=null;if(update==null)return;using var stream=new FileStream(update.Path,FileMode.Open,FileAccess.Read,FileShare.Read);if(stream.Length!=update.Manifest.Size||!CryptographicOperations.FixedTimeEquals(SHA256.HashData(stream),Convert.FromHexString(update.Manifest.Sha256)))throw new InvalidDataException("Update checksum mismatch.");UpdateInstaller.Launch(update);}
 public void Dispose()=>_http.Dispose();
}
