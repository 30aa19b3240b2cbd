/*
 * Measures triangle meshes given as a vertex list plus a flat index list read three at a time, in
 * a Y-up frame where X and Z span the ground. Volume and FootprintArea sum per-triangle terms
 * directly. LargestFaceArea builds on MinAreaRect, which uses ConvexHullXZ and Cross, and on
 * IsClosedMesh, which welds vertices on the same 4-decimal grid that R4 rounds to. Trailing
 * indices that do not complete a triangle are ignored by each of the loops.
 */
using System;
using System.Collections.Generic;

namespace IxnoLin.Geometry;

/// <summary>Mesh measurement helpers over indexed triangle lists.</summary>
public static class MeshMath
{
    /// <summary>
    /// Largest fraction of edges used by a single triangle that still counts as closed: 5 boundary
    /// edges out of 100 gives 0.05 and passes.
    /// </summary>
    private const double OpenEdgeShare = 0.05;
    /// <summary>
    /// Grid factor shared by welding and R4: 10000 keeps coordinates to 4 decimal places, e.g.
    /// 1.23456 becomes 12345.6, rounds to 12346, then 1.2346.
    /// </summary>
    private const double WeldScale = 10000d;

    /// <summary>4-dp rounding.</summary>
    public static double R4(double n) => Math.Round(n * WeldScale) / WeldScale;

    /// <summary>
    /// Sums the signed volumes of tetrahedra spanned by the origin and each triangle, a·(b×c)/6.
    /// For a closed, consistently wound mesh the sum equals the enclosed volume, and Math.Abs
    /// removes the sign that the winding direction gives.
    /// </summary>
    public static double Volume(IReadOnlyList<BuildingVariantData.Vertex> verts, IReadOnlyList<int> tris)
    {
        double total = 0;
        for (int i = 0; i + 2 < tris.Count; i += 3)
        {
            var (a, b, c) = (verts[tris[i]], verts[tris[i + 1]], verts[tris[i + 2]]);
            total += (a.X * (b.Y * c.Z - b.Z * c.Y)
                    - a.Y * (b.X * c.Z - b.Z * c.X)
                    + a.Z * (b.X * c.Y - b.Y * c.X)) / 6.0;
        }
        return Math.Abs(total);
    }

    public static double FootprintArea(IReadOnlyList<BuildingVariantData.Vertex> verts, IReadOnlyList<int> tris)
    {
        double total = 0;
        for (int i = 0; i + 2 < tris.Count; i += 3)
        {
            var (a, b, c) = (verts[tris[i]], verts[tris[i + 1]], verts[tris[i + 2]]);
            // Twice the Y component of the triangle normal, which is twice its area projected onto
            // the ground plane, and only positive values are summed. Example: a=(0,0,0),
            // b=(0,0,1), c=(1,0,0) gives cross = 1·1 − 0·0 = 1, adding 0.5.
            double cross = (b.Z - a.Z) * (c.X - a.X) - (b.X - a.X) * (c.Z - a.Z);
            if (cross > 0) total += cross / 2.0;
        }
        return total;
    }

    /// <summary>True when at most a small share of the edges belong to a single
    /// triangle. Vertices are welded first (STL export gives each triangle its own).</summary>
    public static bool IsClosedMesh(IReadOnlyList<BuildingVariantData.Vertex> verts, IReadOnlyList<int> tris)
    {
        int nextId = 0;
        var buckets = new Dictionary<int, List<long>>();

        // Quantizes a vertex to the weld grid, hashes it and searches that hash's bucket. The
        // bucket stores flat runs of four longs (qx, qy, qz, id), so colliding hashes are told
        // apart by exact comparison. An unseen position gets the next sequential id.
        int IdOf(BuildingVariantData.Vertex v)
        {
            long qx = (long)Math.Round(v.X * WeldScale);
            long qy = (long)Math.Round(v.Y * WeldScale);
            long qz = (long)Math.Round(v.Z * WeldScale);
            int hash = (int)(qx * 73856093L) ^ (int)(qy * 19349663L) ^ (int)(qz * 83492791L);
            if (!buckets.TryGetValue(hash, out var bucket))
                buckets[hash] = bucket = new List<long>();
            for (int k = 0; k < bucket.Count; k += 4)
                if (bucket[k] == qx && bucket[k + 1] == qy && bucket[k + 2] == qz)
                    return (int)bucket[k + 3];
            int id = nextId++;
            bucket.Add(qx); bucket.Add(qy); bucket.Add(qz); bucket.Add(id);
            return id;
        }

        // Ids stay below the count of distinct welded vertices, which cannot exceed tris.Count, so
        // p * maxId + q is unique per unordered pair. With maxId 10, edge (5,2) becomes 2·10+5 =
        // 25.
        long maxId = tris.Count + 1L;
        var edges = new Dictionary<long, int>();
        for (int i = 0; i + 2 < tris.Count; i += 3)
        {
            int ia = IdOf(verts[tris[i]]), ib = IdOf(verts[tris[i + 1]]), ic = IdOf(verts[tris[i + 2]]);
            for (int e = 0; e < 3; e++)
            {
                int p = e == 0 ? ia : e == 1 ? ib : ic;
                int q = e == 0 ? ib : e == 1 ? ic : ia;
                long key = p < q ? p * maxId + q : q * maxId + p;
                // Counts the triangles using each edge; a count of 1 marks a boundary edge.
                edges[key] = edges.TryGetValue(key, out int n) ? n + 1 : 1;
            }
        }
        // Without a complete triangle there are no edges, and the mesh is reported as closed.
        if (edges.Count == 0) return true;
        int boundary = 0;
        foreach (int n in edges.Values) if (n == 1) boundary++;
        return boundary / (double)edges.Count <= OpenEdgeShare;
    }

    /// <summary>Monotone chain convex hull over (X, Z) pairs.</summary>
    public static List<(double, double)> ConvexHullXZ(IReadOnlyList<(double X, double Z)> pts)
    {
        // Fewer than three points are returned as they are, unsorted.
        if (pts.Count < 3) return new List<(double, double)>(pts);
        var s = new List<(double, double)>(pts);
        s.Sort((a, b) => a.Item1 != b.Item1 ? a.Item1.CompareTo(b.Item1) : a.Item2.CompareTo(b.Item2));
        var lower = new List<(double, double)>();
        // Pops the last point while it does not make a strict left turn. The <= 0 test also drops
        // collinear points, so only corners remain.
        foreach (var p in s)
        {
            while (lower.Count >= 2 && Cross(lower[^2], lower[^1], p) <= 0) lower.RemoveAt(lower.Count - 1);
            lower.Add(p);
        }
        var upper = new List<(double, double)>();
        for (int i = s.Count - 1; i >= 0; i--)
        {
            var p = s[i];
            while (upper.Count >= 2 && Cross(upper[^2], upper[^1], p) <= 0) upper.RemoveAt(upper.Count - 1);
            upper.Add(p);
        }
        // The last point of each chain is the first point of the other, so both are removed before
        // joining to avoid duplicating them.
        lower.RemoveAt(lower.Count - 1);
        upper.RemoveAt(upper.Count - 1);
        lower.AddRange(upper);
        if (lower.Count > 0) return lower;
        return new List<(double, double)> { s[0] };
    }

    internal static double Cross((double, double) o, (double, double) a, (double, double) b)
        => (a.Item1 - o.Item1) * (b.Item2 - o.Item2) - (a.Item2 - o.Item2) * (b.Item1 - o.Item1);

    /// <summary>Minimum-area rotated bounding rectangle (rotating calipers) over
    /// (X, Z) pairs. Returns (width, depth, unit X) with width >= depth.</summary>
    public static (double Width, double Depth, double UnitX, double UnitZ) MinAreaRect(
        IReadOnlyList<(double X, double Z)> pts)
    {
        var hull = ConvexHullXZ(pts);
        var best = (Width: 0.0, Depth: 0.0, UnitX: 1.0, UnitZ: 0.0);
        // With fewer than two hull points the result is zero size along the X axis.
        if (hull.Count < 2) return best;

        double bestArea = double.PositiveInfinity;
        // Tries each hull edge as one side of the rectangle, since a minimum-area rectangle has a
        // side collinear with a hull edge. Edges shorter than 1e-9 come from repeated points and
        // are skipped.
        for (int i = 0; i < hull.Count; i++)
        {
            var p = hull[i];
            var q = hull[(i + 1) % hull.Count];
            double ex = q.Item1 - p.Item1, ez = q.Item2 - p.Item2;
            double len = Math.Sqrt(ex * ex + ez * ez);
            if (len < 1e-9) continue;
            ex /= len; ez /= len;

            double uMin = double.PositiveInfinity, uMax = double.NegativeInfinity;
            double vMin = double.PositiveInfinity, vMax = double.NegativeInfinity;
            foreach (var h in hull)
            {
                // u projects onto the edge direction and v onto its perpendicular (-ez, ex).
                double u = h.Item1 * ex + h.Item2 * ez;
                double v = -h.Item1 * ez + h.Item2 * ex;
                if (u < uMin) uMin = u;
                if (u > uMax) uMax = u;
                if (v < vMin) vMin = v;
                if (v > vMax) vMax = v;
            }
            double width = uMax - uMin, depth = vMax - vMin;
            double area = width * depth;
            if (area < bestArea)
            {
                bestArea = area;
                // Keeps width as the longer side; when the perpendicular extent is longer, the
                // sides swap and the reported unit becomes the perpendicular. Example: an
                // axis-aligned 4×2 rectangle with edge (1,0) gives (4, 2, 1, 0).
                best = width >= depth
                    ? (width, depth, ex, ez)
                    : (depth, width, -ez, ex);
            }
        }
        return best;
    }

    /// <summary>Largest projected area of the mesh, seen along the bounding
    /// rectangle's two axes or from above, halved for closed meshes and capped by
    /// the product of the two largest bounding extents.</summary>
    public static double LargestFaceArea(IReadOnlyList<BuildingVariantData.Vertex> verts, IReadOnlyList<int> tris)
    {
        if (tris.Count < 3) return 0;
        var pts = new List<(double, double)>();
        double yMin = double.PositiveInfinity, yMax = double.NegativeInfinity;
        for (int i = 0; i + 2 < tris.Count; i += 3)
        {
            for (int k = 0; k < 3; k++)
            {
                var v = verts[tris[i + k]];
                pts.Add((v.X, v.Z));
                if (v.Y < yMin) yMin = v.Y;
                if (v.Y > yMax) yMax = v.Y;
            }
        }
        if (pts.Count == 0 || double.IsInfinity(yMin)) return 0;
        var rect = MinAreaRect(pts);
        // Bounding extents are the two ground-plane rectangle sides plus the vertical span; after
        // sorting descending, the first two form cap.
        double[] dims = { rect.Width, rect.Depth, yMax - yMin };
        Array.Sort(dims);
        Array.Reverse(dims);
        double cap = dims[0] * dims[1];   // product of the two largest extents
        double sx = rect.UnitX, sz = rect.UnitZ; // bounding-rect unit axis
        double axu = 0, axv = 0, axw = 0;
        double total = 0;
        // Each axis sum adds the absolute normal component along that axis divided by 2, which is
        // the triangle's area projected across that axis, while total accumulates true surface
        // area.
        for (int i = 0; i + 2 < tris.Count; i += 3)
        {
            var a = verts[tris[i]]; var b = verts[tris[i + 1]]; var c = verts[tris[i + 2]];
            double bax = b.X - a.X, bay = b.Y - a.Y, baz = b.Z - a.Z;
            double cax = c.X - a.X, cay = c.Y - a.Y, caz = c.Z - a.Z;
            double cx = bay * caz - baz * cay;
            double cy = baz * cax - bax * caz;   // y normal == Sketchup z normal component
            double cz = bax * cay - bay * cax;   // z normal == Sketchup y normal component
            double area = Math.Sqrt(cx * cx + cy * cy + cz * cz) / 2.0;
            total += area;
            axu += Math.Abs(cx * sx + cz * sz) / 2.0;      // seen along the rect's long axis
            axv += Math.Abs(-cx * sz + cz * sx) / 2.0;     // seen along the rect's short axis
            axw += Math.Abs(cy) / 2.0;                     // seen from above
        }
        if (total <= 0) return 0;
        bool closed = IsClosedMesh(verts, tris);
        // A closed mesh projects both front and back onto each plane, so the sum is halved.
        // Example: a closed unit cube has axw = 2 (top plus bottom), halved to 1, and cap 1·1
        // keeps 1.
        double candidate = Math.Max(axu, Math.Max(axv, axw)) / (closed ? 2.0 : 1.0);
        return Math.Min(cap, candidate);
    }
}
