using System;
using Rhino;
using Rhino.PlugIns;
using Rhino.UI;

namespace IxnoLin;

/// <summary>
/// Plugin singleton. Website URL is persisted in plugin settings.
/// </summary>
public sealed class SelvazaPlugin : PlugIn
{
    private const string WebClientUrlKey = "WebClientUrl";
    private const string DefaultWebClientUrl = "https://app.buildsync.example";

    /// <summary>
    /// Rhino creates the plug-in once; the static Instance stays null until then, so callers must
    /// check it.
    /// </summary>
    public SelvazaPlugin() => Instance = this;

    public static SelvazaPlugin? Instance { get; private set; }

    public string WebClientUrl
    {
        // The default applies until a URL has been saved via the SelvazaUrl command.
        get => Settings.GetString(WebClientUrlKey, DefaultWebClientUrl);
        set => Settings.SetString(WebClientUrlKey, value);
    }

    protected override LoadReturnCode OnLoad(ref string errorMessage)
    {
        try
        {
            Panels.RegisterPanel(
                this,
                typeof(SelvazaPanel),
                "Selvaza",
                SelvazaResources.Icon()
            );
            return LoadReturnCode.Success;
        }
        catch (Exception ex)
        {
            errorMessage = ex.Message;
            RhinoApp.WriteLine("Selvaza: failed to register panel - " + ex.Message);
            // Registration failure aborts loading and shows the message to the user.
            return LoadReturnCode.ErrorShowDialog;
        }
    }
}
