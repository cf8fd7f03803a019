/*
 * Sets the UI language from a `--lang=` argument or the system, then finishes any interrupted
 * update and exits if one was handled. It then seeds the report profile file and reads the
 * remaining command-line arguments. With a database and test numbers it opens `ChartForm` on those
 * samples; otherwise it opens an empty shell form, first showing a warning if the launch arguments
 * were incomplete. After the form closes, a queued update installer is launched, and any exception
 * during startup or while the form runs ends in an error box.
 */
using System.Windows.Forms;
using CallaRio.Infrastructure.Updates;
using CallaRio.Models;
using CallaRio.Localization;
using CallaRio.Infrastructure.DbHelper;

namespace CallaRio;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        ApplicationConfiguration.Initialize();

        try
        {
            var args = Environment.GetCommandLineArgs();
            ApplyLanguageOverride(args);
            // When no valid `--lang=` was given, the system language is used instead; after this
            // block the override flag is set on every path.
            if (!ModuleDeclare.LanguageOverrideSpecified)
            {
                ModuleDeclare.LangugeID = ModuleFunction.GetSystemLanuageID();
                ModuleDeclare.LanguageOverrideSpecified = true;
            }

            // A true result ends `Main` before any window opens.
            if (UpdateInstaller.RecoverInterruptedUpdate())
            {
                return;
            }

            EnsureReportProfileSeeded();

            // True means launch arguments were recognised; a null `startupOptions` then means they
            // were incomplete, so the user is warned and the shell form opens instead. False means
            // there were no launch arguments at all.
            if (TryLoadFromCommandLine(args, out var startupOptions, out var startupError))
            {
                if (startupOptions.HasValue)
                {
                    RunWithOptions(startupOptions.Value);
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(startupError))
                    {
                        MessageBox.Show(
                            startupError,
                            "?????????????",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }

                    RunShellMode();
                }

                return;
            }

            RunShellMode();
        }
        catch (Exception ex)
        {
            // Only the message is shown and nothing is rethrown, so the process then ends
            // normally.
            MessageBox.Show(
                $"????????{ex.Message}",
                "????",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    private static void RunShellMode()
    {
        // Shell mode opens with no database and no samples, using the same default channels that
        // command-line launches fall back to.
        using var form = new ChartForm(
            dbPath: string.Empty,
            samples: [],
            defaultXChan: 4098,
            defaultYChan: 4097);

        Application.Run(form);
        // Runs only after `Application.Run` returns, that is, once the main form has closed.
        LaunchPendingUpdate();
    }

    private static void RunWithOptions(StartupOptions options)
    {
        // Shows a warning and returns without opening any window, so no update launch follows on
        // this path.
        if (string.IsNullOrWhiteSpace(options.DbPath) || options.Samples.Count == 0)
        {
            MessageBox.Show(
                "没有可展示的数据库或试样数据。",
                "数据缺失",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            return;
        }

        using var form = new ChartForm(
            options.DbPath,
            options.Samples,
            options.DefaultXChannel,
            options.DefaultYChannel);

        Application.Run(form);
        LaunchPendingUpdate();
    }

    private static void LaunchPendingUpdate()
    {
        try
        {
            UpdateService.LaunchQueuedInstaller();
        }
        catch
        {
            // The exception detail is discarded; the user sees only a localized failure message.
            AntdUI.Modal.open(new AntdUI.Modal.Config(LocalizationProvider.T("SoftwareUpdates"), LocalizationProvider.T("UpdateInstallFailed"), AntdUI.TType.Error)
            {
                OkText = LocalizationProvider.T("CommonOk"),
                CancelText = null
            });
        }
    }

    /// <summary>
    /// Example: `app.exe --db="data\run.db" --tests=3,1;3` gives the full path of `data\run.db`,
    /// the test set {1,3}, samples ordered 1 then 3 and labelled `run#1` and `run#3`, and channels
    /// 4098 and 4097 because no channel flags were given.
    /// </summary>
    private static bool TryLoadFromCommandLine(string[] args, out StartupOptions? options, out string? errorMessage)
    {
        options = null;
        errorMessage = null;
        // `args[0]` is the executable path, so a length of one or less means no user arguments.
        if (args.Length <= 1)
        {
            return false;
        }

        string? dbPath = null;
        var testNos = new HashSet<int>();
        int? defaultXChannel = null;
        int? defaultYChannel = null;
        var hasLaunchArgs = false;

        foreach (var rawArg in args.Skip(1))
        {
            if (string.IsNullOrWhiteSpace(rawArg))
            {
                continue;
            }

            var arg = rawArg.Trim();
            // Prefixes are matched case-insensitively; a later `--db=` replaces an earlier one,
            // while several `--tests=` arguments add to the same set.
            if (arg.StartsWith("--db=", StringComparison.OrdinalIgnoreCase))
            {
                var value = TrimQuotes(arg[5..]);
                // An empty or quotes-only value is ignored and does not count as a launch
                // argument.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    dbPath = Path.GetFullPath(value);
                    hasLaunchArgs = true;
                }
            }
            else if (arg.StartsWith("--tests=", StringComparison.OrdinalIgnoreCase))
            {
                // This counts as a launch argument even when no number parses, which later
                // produces the missing-tests warning.
                hasLaunchArgs = true;
                var body = arg[8..];
                // Tokens that are not integers are skipped silently, and the set drops duplicates.
                foreach (var token in body.Split([',', ';'], StringSplitOptions.RemoveEmptyEntries))
                {
                    if (int.TryParse(token.Trim(), out var no))
                    {
                        testNos.Add(no);
                    }
                }
            }
            else if (arg.StartsWith("--xchan=", StringComparison.OrdinalIgnoreCase))
            {
                if (int.TryParse(arg[8..], out var x))
                {
                    defaultXChannel = x;
                }

                // An unparsable channel still marks a launch, and the default channel is used for
                // it.
                hasLaunchArgs = true;
            }
            else if (arg.StartsWith("--ychan=", StringComparison.OrdinalIgnoreCase))
            {
                if (int.TryParse(arg[8..], out var y))
                {
                    defaultYChannel = y;
                }

                hasLaunchArgs = true;
            }
        }

        // Arguments that match none of the prefixes, such as `--lang=` alone, lead to shell mode
        // with no warning.
        if (!hasLaunchArgs)
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(dbPath))
        {
            errorMessage = "请提供 --db= 数据库路径。";
            return true;
        }

        if (testNos.Count == 0)
        {
            errorMessage = "请提供有效的 --tests= 试样编号。";
            return true;
        }

        var samples = testNos
            .OrderBy(n => n)
            .Select(testNo =>
            {
                return new SampleKey(testNo, $"{Path.GetFileNameWithoutExtension(dbPath)}#{testNo}");
            })
            .ToList();

        options = new StartupOptions(
            dbPath,
            samples,
            defaultXChannel ?? 4098,
            defaultYChannel ?? 4097);
        return true;
    }


    /// <summary>
    /// The order is: keep an existing profile, else copy a loose resource file, else write the
    /// embedded copy. Exceptions are swallowed.
    /// </summary>
    private static void EnsureReportProfileSeeded()
    {
        try
        {
            var targetProfilePath = FieldProfileLoader.ResolveProfilePath("reportProfile.json");
            if (File.Exists(targetProfilePath))
            {
                return;
            }

            if (TryCopyProfileFromResourceFile(targetProfilePath))
            {
                return;
            }

            TryCopyProfileFromEmbeddedResource(targetProfilePath);
        }
        catch
        {
            // Seeding should not block startup.
        }
    }

    private static bool TryCopyProfileFromResourceFile(string targetPath)
    {
        // The first candidate that exists is copied; the second is resolved two directories above
        // the base directory.
        var candidatePaths = new[]
        {
            Path.Combine(AppContext.BaseDirectory, "Resources", "reportProfile.json"),
            Path.Combine(AppContext.BaseDirectory, "..", "..", "Resources", "reportProfile.json")
        };

        foreach (var sourcePath in candidatePaths)
        {
            var full = Path.GetFullPath(sourcePath);
            if (!File.Exists(full))
            {
                continue;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);
            // With `overwrite: false`, `File.Copy` throws if the target exists, and the caller's
            // catch absorbs that.
            File.Copy(full, targetPath, overwrite: false);
            return true;
        }

        return false;
    }

    private static void TryCopyProfileFromEmbeddedResource(string targetPath)
    {
        // A null stream means the assembly has no resource with this name, and nothing is written.
        using var stream = typeof(Program).Assembly.GetManifestResourceStream("CallaRio.Resources.reportProfile.json");
        if (stream == null)
        {
            return;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);
        using var output = File.Create(targetPath);
        stream.CopyTo(output);
    }
    private static string? TrimQuotes(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        // Whitespace is trimmed first, then quote characters of either kind at both ends; for
        // example ` 'x.db' ` becomes `x.db`.
        return value.Trim().Trim('"', '\'');
    }

    /// <summary>
    /// Only the first `--lang=` argument is used. If it is not an integer, the scan stops and the
    /// flag stays unset, so `Main` falls back to the system language.
    /// </summary>
    private static void ApplyLanguageOverride(string[]? args)
    {
        if (args == null || args.Length <= 1)
        {
            return;
        }

        foreach (var rawArg in args.Skip(1))
        {
            if (string.IsNullOrWhiteSpace(rawArg))
            {
                continue;
            }

            var arg = rawArg.Trim();
            if (arg.StartsWith("--lang=", StringComparison.OrdinalIgnoreCase))
            {
                if (!int.TryParse(TrimQuotes(arg[7..]), out var langId))
                {
                    break;
                }

                ModuleDeclare.LangugeID = NormalizeLanguageId(langId);
                ModuleDeclare.LanguageOverrideSpecified = true;
                return;
            }
        }
    }

    /// <summary>
    /// Values outside 0–12 map to 0; for example 15 becomes 0 and 7 stays 7.
    /// </summary>
    private static int NormalizeLanguageId(int value)
    {
        if (value < 0 || value > 12)
        {
            return 0;
        }

        return value;
    }

    private readonly record struct StartupOptions(
        string DbPath,
        List<SampleKey> Samples,
        int DefaultXChannel,
        int DefaultYChannel);
}
