/*
 * Declares the chart window's header display modes and a nested set of Win32 imports for restoring
 * a minimized window, bringing a window to the foreground and joining thread input.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using AntdUI;
using CallaRio.Features.Charting;
using CallaRio.Features.Charting.SectionWorkbench;
using Stream = System.IO.Stream;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

namespace CallaRio;
/// <summary>
/// 图表显示窗口
/// </summary>
public partial class ChartForm : AntdUI.Window, IDetailTableTransferProvider, ISummaryTableSelectionProvider
{
    /// <summary>
    /// Two ways a header can be shown: symbol with unit, or title with symbol.
    /// </summary>
    private enum HeaderDisplayMode
    {
        SymbolWithUnit,
        TitleWithSymbol
    }

    /// <summary>
    /// Windows API 常量和方法
    /// </summary>
    private static class NativeMethods
    {
        /// <summary>
        /// Standard ShowWindow command value that restores a minimized window.
        /// </summary>
        internal const int SW_RESTORE = 9;

        [global::System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        [global::System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [global::System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool IsIconic(IntPtr hWnd);

        /// <summary>
        /// Joins (fAttach true) or separates (false) the input state of two threads, so each attach
        /// should be matched by a detach.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        /// <summary>
        /// Returns the id of the thread that created the window and writes its process id to the
        /// out value.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [global::System.Runtime.InteropServices.DllImport("kernel32.dll")]
        internal static extern uint GetCurrentThreadId();
    }
}
