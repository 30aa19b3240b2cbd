/*
 * Checks that ModelExtractor turns a Rhino document into BuildingVariantData, using the shared
 * sample model and small hand-built documents. It covers element and triangle counts, the axis
 * swap, tags and quantities, the order in which a grouping name is chosen, selection-only
 * extraction, and how Palette numbers colours.
 */
using System;
using System.Linq;
using IxnoLin.Example;
using IxnoLin.Geometry;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace IxnoLin.Tests;

public class ExtractorTests
{
    [Fact]
    public void ExtractsTheVisibleObjectsInMetresWithYUp()
    {
        var doc = SampleModel.Open();
        // ToDictionary throws on a repeated name, so every object in the sample model must have a
        // different name for this lookup to work.
        var ids = doc.Objects.GetObjectList(new ObjectEnumeratorSettings()).ToDictionary(o => o.Attributes.Name, o => o.Id.ToString());
        var result = ModelExtractor.Extract(doc);
        var data = result.Data;
        // The hidden object is left out; the 13 quads become 26 triangles.
        Assert.Equal((3, 26, 0), (result.ElementCount, result.TriangleCount, result.Skipped));
        var core = data.Elements.Single(e => e.Id == ids["Core"]);
        var corners = core.Positions.Select(i => data.Vertices[i]).ToList();
        // A box 10 long, 4 deep and 3 high comes out as X up to 10, Y up to 3 and Z down to -4. So
        // Rhino's height becomes Y and its depth becomes negative Z.
        Assert.Equal((10.0, 3.0, -4.0), (corners.Max(v => v.X), corners.Max(v => v.Y), corners.Min(v => v.Z)));
        // The tags are the full layer path, then the object name, then the grouping name, which
        // the next test reads as the last tag.
        Assert.Equal(new[] { "Building::Walls", "Core", "Concrete" }, core.Tags);
        // Rounding to 6 places absorbs floating-point error in the mesh sums: 120 m³ and 40 m² fit
        // a 10 x 4 x 3 box.
        Assert.Equal(new[] { (120.0, QuantityType.CubicMeters), (40.0, QuantityType.SquareMeters) },
            core.Quantities.Select(q => (Math.Round(q.Value, 6), q.Type)));
        var canopy = data.Elements.Single(e => e.Id == ids["Canopy"]);
        Assert.Equal(new[] { QuantityType.SquareMeters }, canopy.Quantities.Select(q => q.Type));
        // Core and Column share their layer's grey, the canopy has its own red.
        Assert.Equal(2, data.Colors.Count);
        // Distinct().Single() throws if any element has mixed colour indices, so this also proves
        // each element is one colour.
        Assert.Equal(new[] { 0, 1, 0 }, data.Elements.Select(e => e.Colors.Distinct().Single()));
    }

    [Fact]
    public void GroupingNameFollowsItsPriority()
    {
        var doc = new RhinoDoc();
        int slabs = doc.Layers.Add(new Layer { Name = "Slabs" });
        int timber = doc.Materials.Add(new Material { Name = "Timber" });
        var tagged = new ObjectAttributes { LayerIndex = slabs, MaterialIndex = timber, Name = "Beam" };
        // The padding checks that the user text is trimmed before it is used as a name.
        tagged.SetUserString(ModelExtractor.UserTextKey, " Steel ");
        foreach (var attributes in new[]
        {
            tagged,
            new ObjectAttributes { LayerIndex = slabs, MaterialIndex = timber, Name = "Beam" },
            new ObjectAttributes { LayerIndex = slabs, Name = "Beam" },
            new ObjectAttributes { LayerIndex = 7, Name = "Beam" },
            new ObjectAttributes { LayerIndex = 7 }
        })
            doc.Objects.Add(SampleModel.Box(0, 1, 1, 1), attributes);
        // Each object drops one source of the name, in this order: user text, then material, then
        // layer, then object name, then "Unmapped". Layer 7 gives no name here, so the fourth
        // object falls back to "Beam".
        Assert.Equal(new[] { "Steel", "Timber", "Slabs", "Beam", "Unmapped" },
            ModelExtractor.Extract(doc).Data.Elements.Select(e => e.Tags.Last()));
    }

    [Fact]
    public void SelectedOnlyWalksTheSelectionAndObjectsWithoutFacesAreSkipped()
    {
        var doc = SampleModel.Open();
        // An empty mesh has no faces, so it is counted as skipped and not turned into an element.
        doc.Objects.Add(new Mesh(), new ObjectAttributes { Name = "Empty" });
        Assert.Equal(1, ModelExtractor.Extract(doc).Skipped);
        foreach (var obj in doc.Objects.GetObjectList(new ObjectEnumeratorSettings()).Where(o => o.Attributes.Name is "Canopy" or "Empty"))
            obj.Selected = true;
        var selected = ModelExtractor.Extract(doc, selectedOnly: true);
        // Only the Canopy and Empty are selected. The canopy's single quad becomes 2 triangles,
        // and Empty is still counted as skipped.
        Assert.Equal((1, 2, 1), (selected.ElementCount, selected.TriangleCount, selected.Skipped));
    }

    [Fact]
    public void PaletteGivesOneIndexPerColourInTheOrderFirstSeen()
    {
        var palette = new Palette();
        // Ensure returns the existing index for a repeated RGBA. A change in alpha alone still
        // adds a new entry.
        Assert.Equal(new[] { 0, 1, 0, 2 }, new[]
        {
            palette.Ensure(200, 0, 0, 255), palette.Ensure(0, 0, 200, 255), palette.Ensure(200, 0, 0, 255), palette.Ensure(200, 0, 0, 128)
        });
        Assert.Equal(new[] { "200,0,0,255", "0,0,200,255", "200,0,0,128" }, palette.Colors.Select(c => $"{c.R},{c.G},{c.B},{c.A}"));
    }
}
