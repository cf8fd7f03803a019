/*
 * Runs the real update helper end to end. RunHelper writes shell scripts as the old target and the
 * new package, plus a request JSON naming them and an already exited parent process. It then
 * copies CallaRio.Updater.exe out of the UpdateInstaller assembly's resources, runs it, and waits
 * for a request.json.ready file. The tests check whether the target ends up as the new script or
 * the old one.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using CallaRio.Infrastructure.Updates;

namespace CallaRio.Tests;

/// <summary>
/// The update helper, unpacked from CallaRio.exe's resources as UpdateInstaller does and run on a
/// request like the one UpdateInstaller writes, for a parent that has exited. Shell scripts stand
/// for the old and new CallaRio.exe: the new one acknowledges its start as AcknowledgeStartup does.
/// </summary>
public sealed class UpdaterTests : IDisposable
{
    /// <summary>
    /// The old target records its arguments in &lt;path&gt;.started, which shows that the helper
    /// started it.
    /// </summary>
    private const string OldExe = "#!/bin/sh\necho \"$@\" > \"$0.started\"\n";
    private readonly string _directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(_directory, true);

    [Fact]
    public void AcknowledgedPackageReplacesTheTargetAndNoMarkerStays()
    {
        // The new script acknowledges by writing its process id to <path>.update-health-<second
        // argument>.
        const string newExe = "#!/bin/sh\necho $$ > \"$0.update-health-$2\"\n";

        var target = RunHelper(newExe);

        Assert.Equal(newExe, File.ReadAllText(target));
        // Only the target is left: no backup and no acknowledgement file remains.
        Assert.Equal(new[] { target }, Directory.GetFiles(_directory, "CallaRio.exe*"));
    }

    [Fact]
    public void PackageThatNeverAcknowledgesIsReplacedByTheOldTargetWhichStarts()
    {
        var target = RunHelper("#!/bin/sh\nexit 0\n");

        Assert.True(SpinWait.SpinUntil(() => File.Exists(target + ".started"), 5000));
        Assert.Equal(OldExe, File.ReadAllText(target));
        // The old script is back in place, and only its .started file sits beside it.
        Assert.Equal(new[] { target, target + ".started" }, Directory.GetFiles(_directory, "CallaRio.exe*").OrderBy(f => f));
    }

    private string RunHelper(string package)
    {
        var target = Path.Combine(_directory, "CallaRio.exe");
        var packagePath = Path.Combine(_directory, "package.exe");
        File.WriteAllText(target, OldExe);
        File.WriteAllText(packagePath, package);
        Process.Start("chmod", $"+x \"{target}\" \"{packagePath}\"")!.WaitForExit();
        // WriteAllText writes UTF-8 without a byte order mark, so this hash of the script's UTF-8
        // bytes matches the file on disk.
        var payload = JsonSerializer.SerializeToUtf8Bytes(new
        {
            Size = package.Length,
            Sha256 = BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(package))).Replace("-", "")
        });
        // A short sleep stands in for the parent process. Its id and start time are recorded, and
        // it has exited before the helper runs.
        using var parent = Process.Start("sleep", "0.2")!;
        var parentStart = parent.StartTime.ToUniversalTime();
        parent.WaitForExit();
        var request = Path.Combine(_directory, "request.json");
        File.WriteAllBytes(request, JsonSerializer.SerializeToUtf8Bytes(new
        {
            Target = target,
            Package = packagePath,
            ParentPid = parent.Id,
            ParentStartUtc = parentStart,
            Envelope = Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(new { Payload = Convert.ToBase64String(payload) })),
            Relaunch = false
        }));
        var helper = Path.Combine(_directory, "CallaRio.Updater.exe");
        using (var source = typeof(UpdateInstaller).Assembly.GetManifestResourceStream("Updater.CallaRio.Updater.exe")!)
        using (var output = File.Create(helper))
        {
            source.CopyTo(output);
        }

        using var process = Process.Start(new ProcessStartInfo(helper, $"\"{request}\"") { UseShellExecute = false })!;
        Assert.True(process.WaitForExit(20000));
        Assert.True(File.Exists(request + ".ready"));
        return target;
    }
}
