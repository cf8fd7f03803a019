/*
 * Holds the application's name as one shared compile-time constant.
 */
namespace CallaRio;

internal static class CallaRioApp
{
    public const string AppName = "CallaRio";
}
