/*
 * Declares P/Invoke entry points into the native sdbapi64.dll, all using the Cdecl convention,
 * plus constants for its status codes and for Windows code pages. Native handles travel as long
 * values: sdb_open_db returns a connection handle, sdb_open_query takes it and returns a
 * record-set handle, and the move, reset, column and close calls take that record-set handle.
 * Nothing wraps the calls, so callers check each long result themselves.
 */
using System;
using System.Runtime.InteropServices;
namespace CallaRio.Infrastructure.DbHelper;

/// <summary>
/// Static and stateless: every member is a constant or an extern declaration, so the class holds no
/// handles of its own.
/// </summary>
public static class SqliteDbHelper
{
    public const long SDB_OK = 0;

    public const long SDB_ROW = 100;

    // Windows ANSI 默认代码页。
    public const int CP_ACP = 0;

    // UTF-8 代码页。
    public const int CP_UTF8 = 65001;

    [DllImport("sdbapi64.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern long sdb_initialize();

    [DllImport("sdbapi64.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern long sdb_shutdown();

    /// <summary>
    /// fileName is a raw pointer, so no string conversion happens here: the caller supplies the
    /// unmanaged buffer and releases it after the call.
    /// </summary>
    [DllImport("sdbapi64.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern long sdb_open_db(IntPtr fileName, out long connectionHandle);

    [DllImport("sdbapi64.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern long sdb_close_db(long connectionHandle);

    /// <summary>
    /// sql has no CharSet set, so .NET marshals it with the default ANSI conversion through the
    /// system code page, and characters outside that page can be lost.
    /// </summary>
    [DllImport("sdbapi64.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern long sdb_open_query(long connectionHandle, string sql, out long recordSetHandle);

    [DllImport("sdbapi64.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern long sdb_close_query(long recordSetHandle);

    [DllImport("sdbapi64.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern long sdb_reset_query(long recordSetHandle);

    [DllImport("sdbapi64.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern long sdb_move_next(long recordSetHandle);

    [DllImport("sdbapi64.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern long sdb_column_count(long recordSetHandle);

    // sdb_column_name 返回 const char*，因此必须使用 IntPtr 手动解码，不能声明成 string。
    [DllImport("sdbapi64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr sdb_column_name(long recordSetHandle, long index);

    // sdb_column_name16 返回 const wchar_t*，同样使用 IntPtr 手动解码。
    [DllImport("sdbapi64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr sdb_column_name16(long recordSetHandle, long index);

    [DllImport("sdbapi64.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern long sdb_column_int(long recordSetHandle, long index);

    [DllImport("sdbapi64.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern double sdb_column_double(long recordSetHandle, long index);

    // sdb_column_text 返回 const char*，因此必须使用 IntPtr 手动解码。
    [DllImport("sdbapi64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr sdb_column_text(long recordSetHandle, long index);

    // sdb_column_text16 返回 const wchar_t*，同样使用 IntPtr 手动解码。
    [DllImport("sdbapi64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr sdb_column_text16(long recordSetHandle, long index);
}
