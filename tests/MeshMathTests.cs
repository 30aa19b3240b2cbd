/*
 * Checks MeshMath's measurements, rounding, closed-mesh test, convex hull and minimum-area
 * rectangle. Box and grid fixtures have sizes whose expected values can be worked out by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxnoLin.Example;
using IxnoLin.Geometry;
using Rhino;
using Rhino.DocObjects;
using Xunit;

namespace IxnoLin.Tests;

public class MeshMathTests
{
    /// <summary>A 10 x 4 x 3 m box as the extractor hands it to MeshMath.</summary>
    private static (List<BuildingVariantData.Vertex> Verts, List<int> Tris) Box()
    {
        // Metres as model units means no scaling, so the box measures exactly 10 x 4 x 3.
        var doc = new RhinoDoc { ModelUnitSystem = UnitSystem.Meters };
        doc.Objects.Add(SampleModel.Box(0, 10, 4, 3), new ObjectAttributes());
        var data = ModelExtractor.Extract(doc).Data;
        return (data.Vertices, data.Elements[0].Positions);
    }

    /// <summary>A flat n x n grid of unit squares, each split in two triangles.</summary>
    private static bool IsClosedGrid(int n)
    {
        var verts = new List<BuildingVariantData.Vertex>();
        var tris = new List<int>();
        for (int i = 0; i <= n; i++)
            for (int j = 0; j <= n; j++)
                verts.Add(new BuildingVariantData.Vertex { X = i, Z = j });
        // An n x n grid has 3n²+2n edges, and the 4n on its border are open. For n = 26 that gives
        // 104 of 2080, and for n = 25 it gives 100 of 1925, about 5.2%.
        for (int i = 0; i < n; i++)
            for (int j = 0; j < n; j++)
            {
                // a is vertex (i, j) and b is the vertex one row on at (i+1, j). Each square is
                // split along its a to b+1 diagonal.
                int a = i * (n + 1) + j, b = a + n + 1;
                tris.AddRange(new[] { a, b, b + 1, a, b + 1, a + 1 });
            }
        return MeshMath.IsClosedMesh(verts, tris);
    }

    [Fact]
    public void MeasuresATenByFourByThreeMetreBox()
    {
        var (verts, tris) = Box();
        Assert.Equal(120, MeshMath.Volume(verts, tris), 6);
        Assert.Equal(40, MeshMath.FootprintArea(verts, tris), 6);
        Assert.Equal(40, MeshMath.LargestFaceArea(verts, tris), 6);
        // R4 rounds to four decimals, so 1.23456 becomes 1.2346.
        Assert.Equal(1.2346, MeshMath.R4(1.23456));
    }

    [Fact]
    public void ClosedMeshWeldsUnweldedTrianglesAndAllowsFivePercentOpenEdges()
    {
        var (verts, tris) = Box();
        // Every triangle gets its own copies of its vertices, so IsClosedMesh can only find shared
        // edges by welding equal positions.
        var stl = tris.Select(i => verts[i]).ToList();
        Assert.True(MeshMath.IsClosedMesh(stl, Enumerable.Range(0, stl.Count).ToList()));
        Assert.True(IsClosedGrid(26));  // 104 open edges of 2080: exactly 5%
        Assert.False(IsClosedGrid(25)); // 100 of 1925
    }

    [Fact]
    public void HullAndMinAreaRectFollowARotatedRectangle()
    {
        double c = Math.Cos(Math.PI / 6), s = Math.Sin(Math.PI / 6);
        // A 6 x 2 rectangle plus its centre point, all rotated by 30 degrees. The hull must drop
        // the centre.
        var pts = new[] { (0.0, 0.0), (6.0, 0.0), (6.0, 2.0), (0.0, 2.0), (3.0, 1.0) }
            .Select(p => (p.Item1 * c - p.Item2 * s, p.Item1 * s + p.Item2 * c)).ToList();
        Assert.Equal(4, MeshMath.ConvexHullXZ(pts).Count);
        var rect = MeshMath.MinAreaRect(pts);
        Assert.Equal(6, rect.Width, 6);
        Assert.Equal(2, rect.Depth, 6);
        // The rectangle's unit axis must lie along the long side (cos 30°, sin 30°). Either
        // direction is accepted, hence Abs of the dot product.
        Assert.Equal(1, Math.Abs(rect.UnitX * c + rect.UnitZ * s), 6);
    }
}
