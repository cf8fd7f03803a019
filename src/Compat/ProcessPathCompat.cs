using System.Reflection;

namespace CallaRio;

/// <summary>
/// Environment.ProcessPath as the entry executable. Polyfill's reads the process's main module,
/// which under Mono is the runtime (mono-sgen), not CallaRio.exe. Declared in the CallaRio
/// namespace, this one is found before Polyfill's (global using Polyfills) by the program's code.
/// </summary>
internal static class ProcessPathCompat
{
    extension(Environment)
    {
        public static string? ProcessPath => Assembly.GetEntryAssembly()?.Location;
    }
}
