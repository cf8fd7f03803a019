using System.Reflection;
using System.Text.Json;
using CallaRio.Rendering;

namespace CallaRio.Configuration;

internal sealed record UpdatePreferences(bool AutoCheck, string? IgnoredVersion, DateTimeOffset? LastCheckedAtUtc);

/// <summary>
/// The update service is set at build time (MSBuild properties UpdateServiceUrl and
/// UpdatePublicKeyPem); a build without them has updates switched off.
/// </summary>
internal static class UpdateEndpoint
{
    public static string ManifestUrl => Read("UpdateServiceUrl");

    public static string PublicKeyPem => Read("UpdatePublicKeyPem");

    public static bool IsConfigured => ManifestUrl.Length > 0 && PublicKeyPem.Length > 0;

    private static string Read(string key) => typeof(UpdateEndpoint).Assembly
        .GetCustomAttributes<AssemblyMetadataAttribute>()
        .FirstOrDefault(a => a.Key == key)?.Value?.Trim() ?? string.Empty;
}

/// <summary>
/// The user's own preferences (update checks and print options), kept in one JSON file in the
/// user's application data folder.
/// </summary>
internal sealed class SoftwarePreferencesStore
{
    private static readonly TimeSpan AutomaticCheckInterval = TimeSpan.FromDays(1);
    private readonly string _path;
    private readonly object _gate = new();

    public SoftwarePreferencesStore(string? path = null)
    {
        _path = path ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CallaRio", "preferences.json");
    }

    private sealed class Document
    {
        public UpdatePreferences Updates { get; set; } = new(true, null, null);
        public ReportRenderOptions? Printing { get; set; }
    }

    public UpdatePreferences ReadUpdates()
    {
        lock (_gate)
        {
            return Load().Updates;
        }
    }

    public void UpdateUpdates(Func<UpdatePreferences, UpdatePreferences> update)
    {
        lock (_gate)
        {
            var document = Load();
            document.Updates = update(document.Updates);
            Save(document);
        }
    }

    /// <summary>
    /// An automatic check runs at most once a day and only while AutoCheck is on; starting one
    /// records its time.
    /// </summary>
    public bool TryBeginAutomaticCheck(DateTimeOffset now)
    {
        lock (_gate)
        {
            var document = Load();
            var updates = document.Updates;
            if (!updates.AutoCheck || (updates.LastCheckedAtUtc is { } last && now - last < AutomaticCheckInterval))
            {
                return false;
            }

            document.Updates = updates with { LastCheckedAtUtc = now };
            Save(document);
            return true;
        }
    }

    /// <summary>
    /// Returns the saved print options; when none are saved yet, the seed is saved and returned.
    /// </summary>
    public ReportRenderOptions InitializePrinting(ReportRenderOptions seed)
    {
        lock (_gate)
        {
            var document = Load();
            if (document.Printing != null)
            {
                return document.Printing;
            }

            document.Printing = seed;
            Save(document);
            return seed;
        }
    }

    public void SavePrinting(ReportRenderOptions options)
    {
        lock (_gate)
        {
            var document = Load();
            document.Printing = options;
            Save(document);
        }
    }

    private Document Load()
    {
        return File.Exists(_path)
            ? JsonSerializer.Deserialize<Document>(File.ReadAllText(_path)) ?? new Document()
            : new Document();
    }

    private void Save(Document document)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(document, new JsonSerializerOptions { WriteIndented = true }));
    }
}
