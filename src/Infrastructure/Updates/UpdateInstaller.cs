/*
 * Hands replacement of the running executable to a separate helper process. Launch (with a
 * validated update) and RecoverInterruptedUpdate (with no package) both go through LaunchCore.
 * LaunchCore checks that the target is writable, extracts the embedded helper into a fresh
 * directory, writes a JSON request and waits for the helper to acknowledge it. AcknowledgeStartup
 * acts only when the process was started with --update-health and a GUID, and then writes a marker
 * file. RecoverInterruptedUpdate skips such health-check starts.
 */
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using CallaRio.Configuration;

namespace CallaRio.Infrastructure.Updates;

internal static class UpdateInstaller
{
    internal static void Launch(DownloadedUpdate update)
    {
        // A package is only handed over when it carries its signed envelope, which LaunchCore
        // passes base64-encoded in the request.
        if (!UpdateEndpoint.IsConfigured || update.Manifest.Envelope is null)
            throw new InvalidDataException("Update endpoint is not configured.");
        LaunchCore(update);
    }

    internal static bool RecoverInterruptedUpdate()
    {
        var app = Environment.ProcessPath ?? "";
        // Recovery runs only when a recovery file sits beside the executable and this is not a
        // health-check start; false means nothing was attempted.
        if (!File.Exists(app + ".update-recovery.json") || Environment.GetCommandLineArgs().Contains("--update-health"))
            return false;
        // The exclusive open is a probe: if another handle holds the lock file, true is returned
        // without starting a second helper. The handle is released again before LaunchCore runs.
        try { using var _ = new FileStream(app + ".update-lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
        catch (IOException) { return true; }
        // A null update sends an empty package and envelope, with Relaunch set to true.
        LaunchCore(null);
        return true;
    }

    private static void LaunchCore(DownloadedUpdate? update)
    {
        var app = EnsureWritableTarget();
        // A new GUID per launch gives each helper its own directory, so an earlier extraction is
        // never overwritten.
        var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "CallaRio", "Updates", "helper-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(directory);
        var assembly = typeof(UpdateInstaller).Assembly;
        foreach (var resource in new[]
        {
            "CallaRio.Updater.exe",
            "CallaRio.Updater.exe.config"
        })
        {
            // Embedded resources carry an "Updater." prefix; a missing one aborts before any
            // process is started.
            using var source = assembly.GetManifestResourceStream("Updater." + resource)
                ?? throw new IOException("Missing embedded updater: " + resource);
            using var target = File.Create(Path.Combine(directory, resource));
            source.CopyTo(target);
        }
        var request = Path.Combine(directory, "request.json");
        File.WriteAllBytes(request, JsonSerializer.SerializeToUtf8Bytes(new
        {
            Target = app,
            Package = update is null ? "" : Path.GetFullPath(update.Path),
            ParentPid = Environment.ProcessId,
            ParentStartUtc = Process.GetCurrentProcess().StartTime.ToUniversalTime(),
            Envelope = update is null ? "" : Convert.ToBase64String(update.Manifest.Envelope),
            Relaunch = update is null
        }));
        var helperStart = new ProcessStartInfo(Path.Combine(directory, "CallaRio.Updater.exe"))
        {
            UseShellExecute = false,
            CreateNoWindow = true
        };
        helperStart.ArgumentList.Add(request);
        using var helper = Process.Start(helperStart) ?? throw new IOException("Could not launch updater.");
        var started = Stopwatch.StartNew();
        // The helper confirms receipt by creating request.json.ready. Polling every 50 ms fails if
        // the helper exits first or 30 seconds pass. Disposing the Process object afterwards does
        // not stop the helper.
        while (!File.Exists(request + ".ready"))
        {
            if (helper.HasExited || started.Elapsed > TimeSpan.FromSeconds(30))
                throw new IOException("Updater did not acknowledge the request.");
            System.Threading.Thread.Sleep(50);
        }
    }

    internal static string EnsureWritableTarget()
    {
        var app = Environment.ProcessPath ?? throw new IOException("Missing application path.");
        // Only a published CallaRio.exe in the base directory can be replaced.
        if (!Path.GetFileName(app).Equals("CallaRio.exe", StringComparison.OrdinalIgnoreCase)
            || !AppContext.BaseDirectory.Equals(Path.GetDirectoryName(app) + Path.DirectorySeparatorChar,
                StringComparison.OrdinalIgnoreCase))
            throw new IOException("Automatic replacement requires a published CallaRio.exe.");
        // Creating and deleting a uniquely named probe file throws if the directory cannot be
        // written, before any helper is extracted.
        var probe = Path.Combine(Path.GetDirectoryName(app)!, Guid.NewGuid() + ".update-probe");
        using (File.Create(probe)) { }
        File.Delete(probe);
        return app;
    }

    internal static void AcknowledgeStartup()
    {
        var args = Environment.GetCommandLineArgs();
        var index = Array.IndexOf(args, "--update-health");
        // The argument after --update-health must be a 32-digit hex GUID; a missing or malformed
        // value makes this a no-op.
        if (index < 0 || index + 1 >= args.Length || !Guid.TryParseExact(args[index + 1], "N", out _)) return;
        // CreateNew throws if this marker already exists; the file holds this process ID and is
        // flushed to disk before returning.
        using var stream = new FileStream(Environment.ProcessPath + ".update-health-" + args[index + 1],
            FileMode.CreateNew, FileAccess.Write, FileShare.Read);
        stream.Write(Encoding.UTF8.GetBytes(Environment.ProcessId.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        stream.Flush(true);
    }
}
