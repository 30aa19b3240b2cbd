/*
 * Collects distinct RGBA colors in first-seen order and returns each color's position in Colors,
 * so repeated colors share one entry.
 */
using System.Collections.Generic;

namespace IxnoLin.Geometry;

/// <summary>Accumulates a de-duplicated RGBA color table keyed by the packed RGBA value.</summary>
public sealed class Palette
{
    public readonly List<BuildingVariantData.ColorInfo> Colors = new();
    private readonly Dictionary<int, int> _index = new();

    public int Ensure(byte r, byte g, byte b, byte a)
    {
        // For example, 255,0,0,255 packs to 0xFF0000FF; a red channel above 127 makes the key
        // negative, which still keys uniquely.
        int key = (r << 24) | (g << 16) | (b << 8) | a;
        if (_index.TryGetValue(key, out var existing)) return existing;
        int idx = Colors.Count;
        Colors.Add(new BuildingVariantData.ColorInfo { R = r, G = g, B = b, A = a });
        _index[key] = idx;
        return idx;
    }
}
