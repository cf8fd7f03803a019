/*
 * Test helper that runs bash scripts found by walking up from the test binaries, and queries
 * SQLite files with the sqlite3 command. Every call goes through Run, which fails the test on a
 * nonzero exit code.
 */
using System.Diagnostics;

namespace CallaRio.Tests;

/// <summary>
/// Runs the repository's sample-data scripts (stubs/data) and reads databases with the sqlite3 shell.
/// </summary>
internal static class SampleData
{
    public static void MakeDatabase(string path) => Run("bash", $"\"{FindRepositoryFile(Path.Combine("stubs", "data", "make-sample-db.sh"))}\" \"{path}\"");

    public static void WriteUnitTables() => Run("bash", $"\"{FindRepositoryFile(Path.Combine("stubs", "data", "make-units-registry.sh"))}\"");

    /// <summary>
    /// Output is split on newlines with empty lines dropped and each row trimmed, which also strips
    /// a trailing carriage return.
    /// </summary>
    public static List<string> Query(string db, string sql)
        => Run("sqlite3", $"\"{db}\" \"{sql}\"").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Trim()).ToList();

    private static string Run(string program, string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(program, arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        var output = process.StandardOutput.ReadToEnd();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, $"{program} {arguments} failed: {error}");
        return output;
    }

    private static string FindRepositoryFile(string relativePath)
    {
        // The search starts at the test output folder and climbs to the file system root. The
        // first folder holding the relative path wins, and if none does, the method throws.
        for (var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); directory != null; directory = directory.Parent)
        {
            var candidate = Path.Combine(directory.FullName, relativePath);
            if (File.Exists(candidate))
            {
                return candidate;
            }
        }

        throw new FileNotFoundException("Not found above the test folder.", relativePath);
    }
}
