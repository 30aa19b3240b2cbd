/*
 * Rhino command that asks for one or more objects, then a name, and writes that name into each
 * object's user text under ModelExtractor.UserTextKey, or removes that key when the name is blank.
 * The final message counts only the objects whose attributes were actually modified, so it can be
 * lower than the number selected.
 */
using IxnoLin.Geometry;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;

namespace IxnoLin;

/// <summary>
/// Multi-purpose material/grouping classification command.
/// </summary>
public sealed class SelvazaTagCommand : Command
{
    public override string EnglishName => "SelvazaTag";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
        var go = new GetObject
        {
            GeometryFilter = ObjectType.AnyObject
        };
        go.SetCommandPrompt("Select objects to tag with a Selvaza material/grouping name");
        go.GroupSelect = true;
        go.SubObjectSelect = false;
        // Requires at least one object with no upper limit; a cancelled pick returns its result
        // unchanged.
        go.GetMultiple(1, 0);
        if (go.CommandResult() != Result.Success)
            return go.CommandResult();

        // Prompt for the classification name. Empty string clears any existing tag.
        string name = "";
        var rc = RhinoGet.GetString("Selvaza material/grouping name (blank clears tag)", true, ref name);
        if (rc != Result.Success)
            return rc;

        // Trimming first means a name made only of spaces clears the tag, just as empty input
        // does.
        name = name.Trim();

        // Apply/clear the user string on every selected object and commit modifications.
        int count = 0;
        for (int i = 0; i < go.ObjectCount; i++)
        {
            var rhObject = go.Object(i).Object();
            if (rhObject is null)
                continue;

            // The live attributes are not changed in place; ModifyAttributes swaps in the edited
            // copy and reports whether it succeeded.
            var attributes = rhObject.Attributes.Duplicate();
            if (string.IsNullOrEmpty(name))
            {
                attributes.DeleteUserString(ModelExtractor.UserTextKey);
            }
            else
            {
                attributes.SetUserString(ModelExtractor.UserTextKey, name);
            }

            if (doc.Objects.ModifyAttributes(rhObject, attributes, quiet: true))
                count++;
        }

        RhinoApp.WriteLine(string.IsNullOrEmpty(name)
            ? $"Selvaza: cleared tag on {count} object(s)."
            : $"Selvaza: tagged {count} object(s) as \"{name}\".");

        return Result.Success;
    }
}
