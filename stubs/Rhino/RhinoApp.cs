// Stand-in for Rhino (a CAD host program that can't be had here): the application, the document
// and unit conversion, only as far as the Selvaza plug-in, its example and its tests call them.
using System;
using Rhino.DocObjects.Tables;

namespace Rhino;

public static class RhinoApp
{
    /// <summary>Writes to standard output, which plays Rhino's command history.</summary>
    public static void WriteLine(string message) => Console.WriteLine(message);
}

public enum UnitSystem { None, Millimeters, Centimeters, Meters, Inches, Feet }

public static class RhinoMath
{
    /// <summary>The factor that turns a length in <paramref name="from"/> units into <paramref name="to"/> units.</summary>
    public static double UnitScale(UnitSystem from, UnitSystem to) => Metres(from) / Metres(to);

    private static double Metres(UnitSystem units) => units switch
    {
        UnitSystem.Millimeters => 0.001,
        UnitSystem.Centimeters => 0.01,
        UnitSystem.Inches => 0.0254,
        UnitSystem.Feet => 0.3048,
        _ => 1.0
    };
}

/// <summary>An open model. The host sets ActiveDoc to the model it opened.</summary>
public sealed class RhinoDoc
{
    public RhinoDoc() => Objects = new ObjectTable(this);

    public static RhinoDoc ActiveDoc { get; set; }
    public string Name { get; set; } = "";
    public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
    public ObjectTable Objects { get; }
    public StringTable Strings { get; } = new();
    public LayerTable Layers { get; } = new();
    public MaterialTable Materials { get; } = new();
}
