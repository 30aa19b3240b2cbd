using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.UI;

namespace IxnoLin;

// The main command users run from the Rhino command line.
public sealed class SelvazaCommand : Command
{
    public override string EnglishName => "Selvaza";

    /// <summary>
    /// Opening an already open panel brings it forward rather than adding a second one.
    /// </summary>
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        // Opens (or focuses) the Selvaza dockable panel.
        Panels.OpenPanel(typeof(SelvazaPanel).GUID);
        return Result.Success;
    }
}

// Command to view/change the Selvaza web client URL at runtime.
public sealed class SelvazaUrlCommand : Command
{
    public override string EnglishName => "SelvazaUrl";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        var plugin = SelvazaPlugin.Instance;
        if (plugin is null) return Result.Failure;

        // The prompt shows the stored URL as the default, so pressing Enter keeps it.
        var url = plugin.WebClientUrl;
        var rc = RhinoGet.GetString("Selvaza web client URL", true, ref url);
        if (rc != Result.Success) return rc;
        // Only the stored setting changes; an open panel keeps its page until re-created.
        plugin.WebClientUrl = url.Trim();
        RhinoApp.WriteLine($"Selvaza URL set to {plugin.WebClientUrl}. Re-open the Selvaza panel to reload.");
        return Result.Success;
    }
}
