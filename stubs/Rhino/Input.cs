// Stand-in for Rhino (a CAD host program that can't be had here): command-line input, read
// from standard input one line at a time.
using System;
using System.Collections.Generic;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Rhino.Input
{
    public static class RhinoGet
    {
        /// <summary>A typed line replaces value; an empty one keeps it when acceptNothing.</summary>
        public static Result GetString(string prompt, bool acceptNothing, ref string value)
        {
            Console.Write($"{prompt} <{value}>: ");
            var line = Console.ReadLine();
            if (line is null) return Result.Cancel;
            if (line.Length > 0) value = line;
            else if (!acceptNothing) return Result.Nothing;
            return Result.Success;
        }
    }
}

namespace Rhino.Input.Custom
{
    /// <summary>Picks the active document's objects by the names typed on one line.</summary>
    public sealed class GetObject
    {
        private readonly List<RhinoObject> _picked = new();
        private string _prompt = "";
        private Result _result = Result.Cancel;

        public ObjectType GeometryFilter { get; set; }
        public bool GroupSelect { get; set; }
        public bool SubObjectSelect { get; set; }
        public int ObjectCount => _picked.Count;

        public void SetCommandPrompt(string prompt) => _prompt = prompt;

        /// <summary>A maximumNumber of 0 sets no upper limit.</summary>
        public void GetMultiple(int minimumNumber, int maximumNumber)
        {
            Console.Write(_prompt + " (object names): ");
            var names = Console.ReadLine()?.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (names != null && RhinoDoc.ActiveDoc != null)
            {
                foreach (var obj in RhinoDoc.ActiveDoc.Objects.GetObjectList(new ObjectEnumeratorSettings()))
                {
                    if (Array.IndexOf(names, obj.Attributes.Name) < 0) continue;
                    if (maximumNumber > 0 && _picked.Count == maximumNumber) break;
                    obj.Selected = true;
                    _picked.Add(obj);
                }
            }
            _result = _picked.Count >= minimumNumber ? Result.Success : Result.Cancel;
        }

        public Result CommandResult() => _result;

        public ObjRef Object(int index) => new(_picked[index]);
    }
}
