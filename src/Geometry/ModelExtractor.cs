/*
 * Converts the visible objects of a Rhino document into one building-variant payload, with one
 * element per object that yields triangles. Extract enumerates objects and takes their render
 * meshes, falling back to FallbackMesh. It rewrites vertices into meters in a Y-up frame and
 * splits faces into triangles through AddTri. Each element holds indices into the shared vertex
 * list, a per-triangle palette index, tags from BuildTags, and volume and area quantities from
 * MeshMath named by ResolveGroupingName. ExtractResult returns the payload together with counts
 * and the distinct grouping names.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace IxnoLin.Geometry;

/// <summary>
/// Result of one Extract call; MaterialNames comes from a set, so each grouping name appears once.
/// </summary>
public sealed class ExtractResult
{
    public BuildingVariantData Data { get; init; } = new();
    public int ElementCount { get; init; }
    public int TriangleCount { get; init; }
    public int Skipped { get; init; }
    /// <summary>Grouping names of the extracted elements.</summary>
    public IReadOnlyCollection<string> MaterialNames { get; init; } = Array.Empty<string>();
}

/// <summary>Walks a Rhino document, pulling a render mesh out of every visible
/// object and baking it into building-variant triangle data.</summary>
public static class ModelExtractor
{
    /// <summary>
    /// User-string key whose non-blank value overrides every other grouping name.
    /// </summary>
    public const string UserTextKey = "SelvazaMaterial";
    private const byte DefaultGrey = 204;

    public static ExtractResult Extract(RhinoDoc doc, bool selectedOnly = false)
    {
        // Factor from the document's model units to meters, applied to every coordinate before
        // rounding.
        double unitScale = RhinoMath.UnitScale(doc.ModelUnitSystem, UnitSystem.Meters);
        var palette = new Palette();
        var data = new BuildingVariantData();
        var materials = new HashSet<string>();
        int triangles = 0, skipped = 0;

        var settings = new ObjectEnumeratorSettings
        {
            ActiveObjects = true,
            HiddenObjects = false,
            LockedObjects = true,
            NormalObjects = true,
            IncludeLights = false,
            IncludeGrips = false,
            ReferenceObjects = true,
            DeletedObjects = false
        };
        if (selectedOnly) settings.SelectedObjectsFilter = true;

        foreach (var obj in doc.Objects.GetObjectList(settings))
        {
            // Objects reported invisible are passed over without counting as skipped, while
            // objects with no mesh from either source are counted.
            if (obj == null || !obj.Visible) continue;
            var meshes = obj.GetMeshes(MeshType.Render);
            if (meshes == null || meshes.Length == 0)
            {
                meshes = FallbackMesh(obj);
                if (meshes.Length == 0) { skipped++; continue; }
            }

            // Build this element's triangle data in its own block and emit it
            // only when non-empty, so an object that meshes but produces no
            // faces never leaves an empty element.
            var positions = new List<int>();
            var triColors = new List<int>();
            var verts = new List<BuildingVariantData.Vertex>();
            var localTris = new List<int>();

            var drawColor = obj.Attributes.DrawColor(doc);
            // A draw color with alpha 0 is stored as opaque 255, and the returned index is
            // repeated for every triangle of this object.
            int colorIdx = palette.Ensure(drawColor.R, drawColor.G, drawColor.B,
                drawColor.A == 0 ? (byte)255 : drawColor.A);

            foreach (var mesh in meshes)
            {
                if (mesh == null || mesh.Faces.Count == 0) continue;
                // globalBase offsets face indices into the shared data.Vertices for the emitted
                // Positions, while localBase offsets them into this object's own verts list, which
                // MeshMath measures.
                int globalBase = data.Vertices.Count;
                int localBase = verts.Count;

                var mv = mesh.Vertices;
                for (int i = 0; i < mv.Count; i++)
                {
                    var p = mv[i];
                    // Rhino is Z-up, so each vertex is rewritten Y-up as (x, z, −y), scaled to
                    // meters and rounded to 4 decimals. Example in millimeters: (1000, 2000, 3000)
                    // becomes (1, 3, −2).
                    var v = new BuildingVariantData.Vertex
                    {
                        X = MeshMath.R4(p.X * unitScale),
                        Y = MeshMath.R4(p.Z * unitScale),
                        Z = MeshMath.R4(-p.Y * unitScale)
                    };
                    data.Vertices.Add(v);
                    verts.Add(v);
                }
                var faces = mesh.Faces;
                for (int f = 0; f < faces.Count; f++)
                {
                    var face = faces[f];
                    // A quad A-B-C-D is split along its A-C diagonal into triangles A-B-C and
                    // A-C-D, both with this object's color.
                    AddTri(globalBase, localBase, face.A, face.B, face.C, positions, localTris, triColors, colorIdx);
                    if (face.IsQuad)
                        AddTri(globalBase, localBase, face.A, face.C, face.D, positions, localTris, triColors, colorIdx);
                }
            }

            if (positions.Count == 0) { skipped++; continue; }

            string name = ResolveGroupingName(doc, obj);
            materials.Add(name);

            var quantities = new List<BuildingVariantData.Quantity>();
            // Volume is recorded only when the source geometry reports itself solid, whereas area
            // is attempted for every element. Zero, negative or non-finite values are dropped.
            if (IsSolid(obj.Geometry))
            {
                double volume = MeshMath.Volume(verts, localTris);
                if (volume > 0 && double.IsFinite(volume))
                    quantities.Add(new BuildingVariantData.Quantity { Name = name, Value = volume, Type = QuantityType.CubicMeters });
            }
            double area = MeshMath.LargestFaceArea(verts, localTris);
            if (area > 0 && double.IsFinite(area))
                quantities.Add(new BuildingVariantData.Quantity { Name = name, Value = area, Type = QuantityType.SquareMeters });

            // Colors is refreshed per element and again after the loop, so the payload carries the
            // palette even when no element is emitted.
            data.Colors = palette.Colors;
            data.Elements.Add(new BuildingVariantData.Element
            {
                Id = obj.Id.ToString(),
                Positions = positions,
                Colors = triColors,
                Tags = BuildTags(doc, obj, name),
                Quantities = quantities
            });
            // AddTri adds one color entry per triangle, so this count equals the triangles
            // emitted.
            triangles += triColors.Count;
        }

        data.Colors = palette.Colors;
        return new ExtractResult
        {
            Data = data,
            ElementCount = data.Elements.Count,
            TriangleCount = triangles,
            Skipped = skipped,
            MaterialNames = materials
        };
    }

    /// <summary>
    /// Records the same triangle twice: as shared indices for the payload and as element-local
    /// indices for measurement.
    /// </summary>
    private static void AddTri(int globalBase, int localBase, int a, int b, int c,
        List<int> positions, List<int> localTris, List<int> triColors, int colorIdx)
    {
        positions.Add(globalBase + a); positions.Add(globalBase + b); positions.Add(globalBase + c);
        localTris.Add(localBase + a); localTris.Add(localBase + b); localTris.Add(localBase + c);
        triColors.Add(colorIdx);
    }

    /// <summary>Fallback meshing for objects without a render mesh: meshes are
    /// used as they are; breps, extrusions and SubDs are meshed at render quality.</summary>
    private static Mesh[] FallbackMesh(RhinoObject obj)
    {
        var geo = obj.Geometry;
        switch (geo)
        {
            case Mesh mesh:
                return new[] { mesh };
            case Brep brep:
                var brepMeshes = Mesh.CreateFromBrep(brep, MeshingParameters.QualityRenderMesh);
                // A null meshing result becomes an empty array, which Extract counts as skipped.
                return brepMeshes ?? Array.Empty<Mesh>();
            case Extrusion extrusion:
                // Extrusion derives from Surface, not Brep, so convert it to a
                // brep before meshing.
                var extBrep = extrusion.ToBrep();
                if (extBrep == null) return Array.Empty<Mesh>();
                var extMeshes = Mesh.CreateFromBrep(extBrep, MeshingParameters.QualityRenderMesh);
                return extMeshes ?? Array.Empty<Mesh>();
            case SubD subD:
                var subDMesh = Mesh.CreateFromSubD(subD, 0);
                return subDMesh == null ? Array.Empty<Mesh>() : new[] { subDMesh };
            default:
                return Array.Empty<Mesh>();
        }
    }

    /// <summary>True for closed/capped volumes. Open surfaces and other geometry
    /// report false.</summary>
    private static bool IsSolid(GeometryBase geo) => geo switch
    {
        Brep brep => brep.IsSolid,
        Extrusion ext => ext.IsSolid,
        Mesh mesh => mesh.IsClosed,
        SubD subD => subD.IsSolid,
        _ => false
    };

    /// <summary>Priority: custom SelvazaMaterial user string (explicit override) >
    /// material name (other than the default material) > layer path > object
    /// name > "Unmapped".</summary>
    private static string ResolveGroupingName(RhinoDoc doc, RhinoObject obj)
    {
        string userString = obj.Attributes.GetUserString(UserTextKey);
        if (!string.IsNullOrWhiteSpace(userString)) return userString.Trim();

        // Material names are trimmed. The default material is matched case-insensitively and falls
        // through to the layer path.
        var material = obj.GetMaterial(true);
        if (material != null && !string.IsNullOrWhiteSpace(material.Name)
            && !material.Name.Equals("Default Material", StringComparison.OrdinalIgnoreCase))
            return material.Name.Trim();

        // The layer path comes next, then the object's own name. Every returned value is trimmed.
        var layer = doc.Layers[obj.Attributes.LayerIndex];
        if (layer != null && !string.IsNullOrWhiteSpace(layer.FullPath))
            return layer.FullPath.Trim();

        if (!string.IsNullOrWhiteSpace(obj.Attributes.Name))
            return obj.Attributes.Name.Trim();

        return "Unmapped";
    }

    /// <summary>Tags from the layer path, the object name and the grouping name.</summary>
    private static List<string> BuildTags(RhinoDoc doc, RhinoObject obj, string name)
    {
        // Tags keep the untrimmed layer path and object name. The grouping name is appended last
        // and may repeat one of them when it came from the same source.
        var layer = doc.Layers[obj.Attributes.LayerIndex];
        var tags = new List<string>();
        if (layer != null && !string.IsNullOrWhiteSpace(layer.FullPath))
            tags.Add(layer.FullPath);
        if (!string.IsNullOrWhiteSpace(obj.Attributes.Name))
            tags.Add(obj.Attributes.Name);
        tags.Add(name);
        return tags;
    }
}
