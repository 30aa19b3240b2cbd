// Stand-in for Rhino (a CAD host program that can't be had here): the document's objects,
// their attributes, layers and materials.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.DocObjects;

public enum ObjectType { AnyObject }

public enum ObjectColorSource { ColorFromLayer, ColorFromObject }

/// <summary>Only HiddenObjects and SelectedObjectsFilter change what is walked; the rest are kept.</summary>
public sealed class ObjectEnumeratorSettings
{
    public bool ActiveObjects { get; set; }
    public bool HiddenObjects { get; set; }
    public bool LockedObjects { get; set; }
    public bool NormalObjects { get; set; }
    public bool IncludeLights { get; set; }
    public bool IncludeGrips { get; set; }
    public bool ReferenceObjects { get; set; }
    public bool DeletedObjects { get; set; }
    public bool SelectedObjectsFilter { get; set; }
}

public sealed class RhinoObject
{
    private static readonly Material DefaultMaterial = new() { Name = "Default Material" };
    private readonly RhinoDoc _doc;

    internal RhinoObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes)
    {
        _doc = doc;
        Geometry = geometry;
        Attributes = attributes;
    }

    public Guid Id { get; } = Guid.NewGuid();
    public GeometryBase Geometry { get; }
    public ObjectAttributes Attributes { get; internal set; }
    public bool Visible => Attributes.Visible;
    public bool Selected { get; set; }

    /// <summary>Nothing is drawn here, so no object has cached meshes.</summary>
    public Mesh[] GetMeshes(MeshType meshType) => new Mesh[0];

    public Material GetMaterial(bool frontMaterial) => _doc.Materials[Attributes.MaterialIndex] ?? DefaultMaterial;
}

public sealed class ObjectAttributes
{
    private Dictionary<string, string> _userStrings = new();

    public string Name { get; set; } = "";
    public int LayerIndex { get; set; }
    public int MaterialIndex { get; set; } = -1;
    public bool Visible { get; set; } = true;
    public ObjectColorSource ColorSource { get; set; }
    public Color ObjectColor { get; set; }

    public Color DrawColor(RhinoDoc document) => ColorSource == ObjectColorSource.ColorFromObject
        ? ObjectColor
        : document.Layers[LayerIndex]?.Color ?? Color.Black;

    /// <summary>
    /// Stores null as a value and always returns true, whereas Rhino removes the key when the value
    /// is null.
    /// </summary>
    public bool SetUserString(string key, string value)
    {
        _userStrings[key] = value;
        return true;
    }

    public string GetUserString(string key) => _userStrings.TryGetValue(key, out var value) ? value : null;

    public bool DeleteUserString(string key) => _userStrings.Remove(key);

    public ObjectAttributes Duplicate()
    {
        var copy = (ObjectAttributes)MemberwiseClone();
        copy._userStrings = new Dictionary<string, string>(_userStrings);
        return copy;
    }
}

public sealed class Layer
{
    public Guid Id { get; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public Guid ParentLayerId { get; set; }
    public Color Color { get; set; } = Color.Black;
    /// <summary>Set when the layer is added: the parent chain's names joined with "::".</summary>
    public string FullPath { get; internal set; } = "";
}

public sealed class Material
{
    public string Name { get; set; } = "";
}

public sealed class ObjRef
{
    private readonly RhinoObject _object;
    internal ObjRef(RhinoObject rhinoObject) => _object = rhinoObject;
    public RhinoObject Object() => _object;
}
