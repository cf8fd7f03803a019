/*
 * Exercises Program's command-line handling by calling its private static methods through
 * reflection. TryLoadFromCommandLine returns whether launch options were present and hands back
 * either parsed options or an error message through out parameters. ApplyLanguageOverride sets
 * ModuleDeclare's language and override flag. Dispose restores both captured values.
 */
using System.Reflection;
using CallaRio.Infrastructure.DbHelper;

namespace CallaRio.Tests;

/// <summary>
/// The command-line rules of Program, through its own private parsers. The language override sets
/// the process-wide ModuleDeclare language, hence the collection.
/// </summary>
[Collection("ModuleDeclare")]
public sealed class StartupTests : IDisposable
{
    private const string Exe = "CallaRio.exe";
    private readonly (int Id, bool Specified) _language = (ModuleDeclare.LangugeID, ModuleDeclare.LanguageOverrideSpecified);

    public void Dispose() => (ModuleDeclare.LangugeID, ModuleDeclare.LanguageOverrideSpecified) = _language;

    [Theory]
    [InlineData]
    [InlineData("--lang=1", "--other")]
    [InlineData("--db=", "  ")]
    public void ArgumentsWithoutLaunchOptionsAreNotHandled(params string[] options)
    {
        // A --lang option, an unknown option, an empty --db= and a blank argument are not launch
        // options, so nothing is handled and both outputs stay null.
        Assert.False(Parse(new[] { Exe }.Concat(options).ToArray(), out var parsed, out var error));
        Assert.Null(parsed);
        Assert.Null(error);
    }

    [Theory]
    [InlineData("--db=", new[] { Exe, "--tests=1,2" })]
    [InlineData("--db=", new[] { Exe, "--tests=x", "--xchan=1" })]
    [InlineData("--tests=", new[] { Exe, "--db=/data/run.ctd" })]
    [InlineData("--tests=", new[] { Exe, "--db=/data/run.ctd", "--tests=x;,y" })]
    public void IncompleteLaunchOptionsAreHandledWithTheFirstMissingOptionNamed(string missing, string[] args)
    {
        Assert.True(Parse(args, out var options, out var error));
        Assert.Null(options);
        Assert.Contains(missing, error);
        // Only one option is named. With --db missing and --tests invalid, the error speaks of
        // --db alone, so --db is checked first.
        Assert.DoesNotContain(missing == "--db=" ? "--tests=" : "--db=", error);
    }

    [Theory]
    [InlineData(4098, 4097, new[] { "--tests=3;1,x,3" })]
    [InlineData(4098, 4097, new[] { "--tests=3;1,x,3", "--xchan=", "--ychan=1.5" })]
    [InlineData(12, 4097, new[] { "--tests=3", "--xchan=12", "--ychan=y", "--TESTS=1" })]
    [InlineData(4098, 7, new[] { "--xchan=abc", "--tests=1;3", "--ychan=7" })]
    public void CompleteLaunchOptionsGiveSortedSpecimensAndTheChannels(int xChannel, int yChannel, string[] options)
    {
        var args = new[] { Exe, "--db=\"/data/run.ctd\"" }.Concat(options).ToArray();

        Assert.True(Parse(args, out var parsed, out var error));

        Assert.Null(error);
        // Surrounding quotes are removed and the path is made absolute.
        Assert.Equal(Path.GetFullPath("/data/run.ctd"), Get<string>(parsed, "DbPath"));
        // Test numbers accept both ; and , as separators and drop anything that is not a number.
        // Repeated or differently cased --tests options are merged, and the result is sorted and
        // unique. Each number is labelled with the file name without extension plus #number, so
        // "3;1,x,3" gives (1, run#1) and (3, run#3).
        Assert.Equal(new[] { (1, "run#1"), (3, "run#3") }, Get<List<Models.SampleKey>>(parsed, "Samples").Select(sample => (sample.TestNo, sample.Label)));
        // A missing, empty or non-integer channel value falls back to 4098 for X and 4097 for Y.
        Assert.Equal((xChannel, yChannel), (Get<int>(parsed, "DefaultXChannel"), Get<int>(parsed, "DefaultYChannel")));
    }

    [Theory]
    [InlineData(8, true, new[] { "--db=a.ctd", "--lang=8", "--lang=1" })]
    [InlineData(7, true, new[] { "--LANG='7'" })]
    [InlineData(0, true, new[] { "--lang=13" })]
    [InlineData(5, false, new[] { "--lang=x", "--lang=1" })]
    [InlineData(5, false, new[] { "--db=a.ctd" })]
    public void FirstLangOptionSetsTheLanguage(int expected, bool specified, string[] options)
    {
        (ModuleDeclare.LangugeID, ModuleDeclare.LanguageOverrideSpecified) = (5, false);

        Invoke("ApplyLanguageOverride", new object[] { new[] { Exe }.Concat(options).ToArray() });

        // The first --lang decides: 8 wins over a later 1, and option-name case and quotes around
        // the value are ignored. A value of 13 gives 0. A non-numeric first value leaves language
        // 5 and the flag unset, even with a valid --lang later.
        Assert.Equal((expected, specified), (ModuleDeclare.LangugeID, ModuleDeclare.LanguageOverrideSpecified));
    }

    private static bool Parse(string[] args, out object? options, out string? error)
    {
        var arguments = new object?[] { args, null, null };
        var handled = (bool)Invoke("TryLoadFromCommandLine", arguments)!;
        (options, error) = (arguments[1], (string?)arguments[2]);
        return handled;
    }

    private static object? Invoke(string method, object?[] arguments)
        => typeof(ChartForm).Assembly.GetType("CallaRio.Program")!
            .GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, arguments);

    private static T Get<T>(object? options, string property)
        => (T)options!.GetType().GetProperty(property)!.GetValue(options)!;
}
