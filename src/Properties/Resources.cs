// Placeholder window icon. The product logo is not in the tree, so src/Properties/logo.ico is a
// plain stand-in: a blue square with a white "C", in 32x32 and 16x16. CallaRio.csproj embeds it
// under the manifest name CallaRio.Properties.logo.ico, which is read here. Replacing logo.ico
// with the real logo needs no change to this file.
using System.Drawing;
using System.IO;
using System.Resources;

namespace CallaRio.Properties;

/// <summary>
/// Stands in for the designer-generated resource class: ChartForm.Designer.cs sets the window icon
/// from <c>global::CallaRio.Properties.Resources.logo</c>.
/// </summary>
internal static class Resources
{
    private const string LogoResourceName = "CallaRio.Properties.logo.ico";

    private static readonly Lazy<Icon> Logo = new(LoadLogo);

    /// <summary>
    /// The window icon. It is read once and the same instance is returned on every call; forms do
    /// not dispose the icon they are given, so sharing it is safe.
    /// </summary>
    internal static Icon logo => Logo.Value;

    private static Icon LoadLogo()
    {
        using Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(LogoResourceName)
            ?? throw new MissingManifestResourceException(
                $"Embedded resource '{LogoResourceName}' is missing; CallaRio.csproj must embed Properties/logo.ico under that name.");

        // Icon(Stream) reads the whole stream in the constructor, so the stream can be closed
        // afterwards.
        return new Icon(stream);
    }
}
