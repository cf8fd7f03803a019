using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace CallaRio.Updater;

/// <summary>
/// The update helper that UpdateInstaller unpacks and starts with the path of its request.json.
/// Once the program has exited, it puts the verified package in place of CallaRio.exe and starts
/// it with --update-health; if that start is not acknowledged, it puts the old exe back and starts
/// it. On recovery (Relaunch) it only puts the old exe back, if one is set aside, and starts it.
/// </summary>
internal static class Program
{
    private static readonly TimeSpan HealthTimeout = TimeSpan.FromMinutes(1);

    private static void Main(string[] args)
    {
        var request = Read(File.ReadAllText(args[0]));
        File.WriteAllText(args[0] + ".ready", "");
        var target = (string)request["Target"];
        var parentStart = DateTime.Parse((string)request["ParentStartUtc"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        while (IsRunning((int)request["ParentPid"], parentStart))
        {
            Thread.Sleep(100);
        }

        using var updateLock = new FileStream(target + ".update-lock", FileMode.OpenOrCreate, FileAccess.ReadWrite,
            FileShare.None, 1, FileOptions.DeleteOnClose);
        var marker = target + ".update-recovery.json";
        var backup = target + ".update-old";
        if (!(bool)request["Relaunch"])
        {
            // The marker, a copy of the request, stands while the old exe is set aside; the program
            // starts recovery when it finds one left over.
            File.Copy(args[0], marker, true);
            if (Install(target, backup, (string)request["Package"], (string)request["Envelope"]))
            {
                File.Delete(backup);
                File.Delete(marker);
                return;
            }
        }

        if (File.Exists(backup))
        {
            File.Delete(target);
            File.Move(backup, target);
        }

        File.Delete(marker);
        Process.Start(new ProcessStartInfo(target) { UseShellExecute = false });
    }

    private static bool Install(string target, string backup, string package, string envelope)
    {
        var id = Guid.NewGuid().ToString("N");
        try
        {
            var payload = Read(Decode((string)Read(Decode(envelope))["Payload"]));
            File.Move(target, backup);
            File.Copy(package, target);
            // The copy in place is checked against the signed size and SHA-256, so the bytes that
            // start are the ones that were verified.
            using (var stream = File.OpenRead(target))
            using (var sha256 = SHA256.Create())
            {
                if (stream.Length != Convert.ToInt64(payload["Size"])
                    || BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", "") != ((string)payload["Sha256"]).ToUpperInvariant())
                {
                    return false;
                }
            }

            using var process = Process.Start(new ProcessStartInfo(target, "--update-health " + id) { UseShellExecute = false })!;
            var started = Stopwatch.StartNew();
            // The start counts once the new exe has written its PID to the health file. Whether it
            // has ended is taken before the file is read, so a PID written just before the end counts.
            for (var ended = false; !ended; Thread.Sleep(100))
            {
                ended = process.HasExited || started.Elapsed > HealthTimeout;
                if (ReadPid(target + ".update-health-" + id) == process.Id)
                {
                    File.Delete(target + ".update-health-" + id);
                    return true;
                }
            }

            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The PID with its start time names the parent, so a PID taken over by another process does
    /// not count. Mono's start times differ by a fraction of a millisecond from read to read.
    /// </summary>
    private static bool IsRunning(int pid, DateTime startUtc)
    {
        try
        {
            using var process = Process.GetProcessById(pid);
            return Math.Abs((process.StartTime.ToUniversalTime() - startUtc).TotalSeconds) < 1;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static int? ReadPid(string path)
    {
        try
        {
            return int.Parse(File.ReadAllText(path), CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Property names are matched without regard to case, as the program reads the envelope.
    /// </summary>
    private static Dictionary<string, object> Read(string json) =>
        new(new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json), StringComparer.OrdinalIgnoreCase);

    private static string Decode(string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64));
}
