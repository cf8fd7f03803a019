/*
 * Defines the signed update manifest and the result of a completed download.
 */
namespace CallaRio.Infrastructure.Updates;
internal sealed record UpdateManifest
{ public int SchemaVersion{get;init;}=2;public string Product{get;init;}="CallaRio";public string Runtime{get;init;}="win-x64";public string PackageKind{get;init;}="single-exe";public long Sequence{get;init;}=0;public DateTimeOffset PublishedAtUtc{get;init;}=default;public DateTimeOffset ExpiresAtUtc{get;init;}=default;
 /// <summary>
 /// Not serialized; holds the raw signed bytes that DownloadAsync verifies again.
 /// </summary>
 [System.Text.Json.Serialization.JsonIgnore]public byte[]? Envelope{get;init;}
 public string Version{get;init;}="";public string DownloadUrl{get;init;}="";public long Size{get;init;}=0;public string Sha256{get;init;}="";public Dictionary<string,string> Notes{get;init;}=new();
 /// <summary>
 /// Tries the requested culture, then "en-US", then "zh-CN", and returns "" if none exists.
 /// </summary>
 public string LocalizedNotes(string culture)=>Notes.GetValueOrDefault(culture)??Notes.GetValueOrDefault("en-US")??Notes.GetValueOrDefault("zh-CN")??"";
}
internal sealed record DownloadedUpdate(string Path,UpdateManifest Manifest);
