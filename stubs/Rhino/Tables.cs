// Stand-in for Rhino (a CAD host program that can't be had here): the document's tables.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables;

public sealed class ObjectTable
{
    private readonly RhinoDoc _doc;
    private readonly List<RhinoObject> _objects = new();

    internal ObjectTable(RhinoDoc doc) => _doc = doc;

    public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
    {
        var obj = new RhinoObject(_doc, geometry, attributes.Duplicate());
        _objects.Add(obj);
        return obj.Id;
    }

    public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings) =>
        _objects.Where(o => (settings.HiddenObjects || o.Visible) && (!settings.SelectedObjectsFilter || o.Selected));

    public bool ModifyAttributes(RhinoObject obj, ObjectAttributes newAttributes, bool quiet)
    {
        if (!_objects.Contains(obj)) return false;
        // Keeps the instance that is passed in, so later edits to newAttributes reach the object;
        // Rhino copies the attributes. The quiet argument is ignored.
        obj.Attributes = newAttributes;
        return true;
    }
}

public sealed class StringTable
{
    private readonly Dictionary<string, string> _strings = new();

    public void SetString(string key, string value) => _strings[key] = value;

    public string GetValue(string key) => _strings.TryGetValue(key, out var value) ? value : null;

    public void Delete(string key) => _strings.Remove(key);
}

/// <summary>Items by index; an index out of range gives null.</summary>
public class CommonComponentTable<T> where T : class
{
    protected readonly List<T> Items = new();

    public virtual int Add(T item)
    {
        Items.Add(item);
        return Items.Count - 1;
    }

    public T this[int index] => index >= 0 && index < Items.Count ? Items[index] : null;
}

public sealed class MaterialTable : CommonComponentTable<Material> { }

public sealed class LayerTable : CommonComponentTable<Layer>
{
    public override int Add(Layer layer)
    {
        var parent = Items.Find(l => l.Id == layer.ParentLayerId);
        layer.FullPath = parent is null ? layer.Name : parent.FullPath + "::" + layer.Name;
        return base.Add(layer);
    }
}
