// Stand-in for Rhino (a CAD host program that can't be had here): geometry. Every shape is kept
// as a mesh; breps, extrusions and SubDs hand that mesh back when meshed.
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry;

public enum MeshType { Render }

public abstract class GeometryBase { }

public struct Point3f
{
    public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
    public float X { get; }
    public float Y { get; }
    public float Z { get; }
}

/// <summary>A triangle repeats C as D.</summary>
public struct MeshFace
{
    public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
    public int A { get; }
    public int B { get; }
    public int C { get; }
    public int D { get; }
    public bool IsQuad => C != D;
}

public sealed class MeshVertexList
{
    private readonly List<Point3f> _points = new();
    public int Count => _points.Count;
    public Point3f this[int index] => _points[index];

    public int Add(double x, double y, double z)
    {
        _points.Add(new Point3f((float)x, (float)y, (float)z));
        return _points.Count - 1;
    }
}

public sealed class MeshFaceList
{
    private readonly List<MeshFace> _faces = new();
    public int Count => _faces.Count;
    public MeshFace this[int index] => _faces[index];

    public int AddFace(int a, int b, int c) => AddFace(a, b, c, c);

    public int AddFace(int a, int b, int c, int d)
    {
        _faces.Add(new MeshFace(a, b, c, d));
        return _faces.Count - 1;
    }
}

public sealed class MeshingParameters
{
    public static MeshingParameters QualityRenderMesh { get; } = new();
}

public sealed class Mesh : GeometryBase
{
    public MeshVertexList Vertices { get; } = new();
    public MeshFaceList Faces { get; } = new();

    /// <summary>True when every edge is shared by exactly two faces.</summary>
    public bool IsClosed
    {
        get
        {
            var edges = new Dictionary<(int, int), int>();
            for (int f = 0; f < Faces.Count; f++)
            {
                var face = Faces[f];
                int[] corners = face.IsQuad ? new[] { face.A, face.B, face.C, face.D } : new[] { face.A, face.B, face.C };
                for (int i = 0; i < corners.Length; i++)
                {
                    int p = corners[i], q = corners[(i + 1) % corners.Length];
                    // Edges are keyed by vertex index, so coincident vertices with different
                    // indices give separate edges; Rhino judges closedness on merged topology
                    // vertices.
                    var edge = p < q ? (p, q) : (q, p);
                    edges[edge] = edges.TryGetValue(edge, out int n) ? n + 1 : 1;
                }
            }
            return edges.Count > 0 && edges.Values.All(n => n == 2);
        }
    }

    /// <summary>
    /// Ignores the meshing parameters and returns the stored mesh itself, whereas Rhino tessellates
    /// the brep; CreateFromSubD likewise ignores the density.
    /// </summary>
    public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters) => new[] { brep.Shape };

    public static Mesh CreateFromSubD(SubD subd, int displayDensity) => subd.Shape;
}

public sealed class Brep : GeometryBase
{
    private Brep(Mesh shape) => Shape = shape;
    internal Mesh Shape { get; }
    public bool IsSolid => Shape.IsClosed;

    public static Brep CreateFromMesh(Mesh mesh, bool trimmedTriangles) => new(mesh);
}

public abstract class Surface : GeometryBase
{
    protected Surface(Mesh shape) => Shape = shape;
    internal Mesh Shape { get; }
    public bool IsSolid => Shape.IsClosed;

    public Brep ToBrep() => Brep.CreateFromMesh(Shape, true);
}

public sealed class Extrusion : Surface
{
    public Extrusion(Mesh shape) : base(shape) { }
}

public sealed class SubD : GeometryBase
{
    private SubD(Mesh shape) => Shape = shape;
    internal Mesh Shape { get; }
    public bool IsSolid => Shape.IsClosed;

    public static SubD CreateFromMesh(Mesh mesh) => new(mesh);
}
