using System.Windows.Forms;

namespace CallaRio;

internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        // This must run before the first window is created, because WinForms rejects these
        // settings afterwards. (.NET Framework has no per-application high-DPI mode to set.)
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
