// Stand-in for Rhino (a CAD host program that can't be had here): commands.
namespace Rhino.Commands;

public enum Result { Success, Cancel, Nothing, Failure }

public enum RunMode { Interactive, Scripted }

public abstract class Command
{
    public abstract string EnglishName { get; }

    protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

    /// <summary>Host side: runs the command as Rhino's command line does.</summary>
    public Result Run(RhinoDoc doc) => RunCommand(doc, RunMode.Interactive);
}
