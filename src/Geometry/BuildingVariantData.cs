/*
 * Plain data classes that Uploader serializes with System.Text.Json into the body of its PUT
 * request. Each JsonPropertyName attribute fixes the lowercase key a property is written under, so
 * renaming a C# property leaves the JSON unchanged, while editing an attribute string changes the
 * wire format. Every list and string starts non-null, so an empty instance serializes as empty
 * arrays and empty strings rather than nulls. Palette builds a list of the same ColorInfo type and
 * hands out int positions into it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IxnoLin.Geometry;

/// <summary>
/// Triangle mesh payload uploaded to the cloud.
/// </summary>
public sealed class BuildingVariantData
{
    [JsonPropertyName("colors")]
    public List<ColorInfo> Colors { get; set; } = new();
    [JsonPropertyName("vertices")]
    public List<Vertex> Vertices { get; set; } = new();
    [JsonPropertyName("elements")]
    public List<Element> Elements { get; set; } = new();

    public sealed class Element
    {
        [JsonPropertyName("id")]
        public string Id { get; set; } = "";
        [JsonPropertyName("positions")]
        public List<int> Positions { get; set; } = new();
        [JsonPropertyName("colors")]
        public List<int> Colors { get; set; } = new();
        [JsonPropertyName("tags")]
        public List<string> Tags { get; set; } = new();
        [JsonPropertyName("quantities")]
        public List<Quantity> Quantities { get; set; } = new();
    }

    public sealed class Quantity
    {
        [JsonPropertyName("value")]
        public double Value { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; } = "";
        [JsonPropertyName("type")]
        public string Type { get; set; } = "";
    }

    /// <summary>
    /// Channels are bytes from 0 to 255 and serialize as plain JSON numbers.
    /// </summary>
    public sealed class ColorInfo
    {
        [JsonPropertyName("r")]
        public byte R { get; set; }
        [JsonPropertyName("g")]
        public byte G { get; set; }
        [JsonPropertyName("b")]
        public byte B { get; set; }
        [JsonPropertyName("a")]
        public byte A { get; set; }
    }

    public sealed class Vertex
    {
        [JsonPropertyName("x")]
        public double X { get; set; }
        [JsonPropertyName("y")]
        public double Y { get; set; }
        [JsonPropertyName("z")]
        public double Z { get; set; }
    }
}
