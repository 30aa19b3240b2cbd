/*
 * Loads the plugin icon and splash logo from resources embedded in the assembly, throwing
 * FileNotFoundException when a name is absent.
 */
using System.IO;
using System.Reflection;

namespace IxnoLin;

/// <summary>Loads the embedded plugin icon and logo.</summary>
internal static class SelvazaResources
{
    private const string IconName = "IxnoLin.Resources.selvaza.ico";
    private const string LogoName = "IxnoLin.Resources.selvaza_logo.png";

    public static System.Drawing.Icon Icon()
    {
        using var s = Stream(IconName);
        return new System.Drawing.Icon(s);
    }

    public static System.Drawing.Bitmap Logo()
    {
        using var s = Stream(LogoName);
        using var image = System.Drawing.Image.FromStream(s);
        // Copying into a new Bitmap lets the stream be disposed here, since a GDI+ image loaded
        // from a stream needs that stream to stay open.
        return new System.Drawing.Bitmap(image);
    }

    private static Stream Stream(string name) =>
        Assembly.GetExecutingAssembly().GetManifestResourceStream(name)
        ?? throw new FileNotFoundException("Embedded resource not found: " + name);
}
