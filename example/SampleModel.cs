/*
 * Builds the in-memory model that the example and the tests open. It is a millimetre document with
 * a Building layer and its Walls child, a Concrete material, and four named objects: a brep, a
 * mesh, an extrusion and a SubD. Box makes the quad mesh that three of those objects are built
 * from.
 */
using System.Drawing;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace IxnoLin.Example;

/// <summary>The model the example opens: a few objects in millimetres.</summary>
public static class SampleModel
{
    public static RhinoDoc Open()
    {
        var doc = new RhinoDoc { Name = "Sample.3dm", ModelUnitSystem = UnitSystem.Millimeters };
        var building = new Layer { Name = "Building" };
        doc.Layers.Add(building);
        // Building is added first so that the table can find it as the parent and set FullPath to
        // Building::Walls. The returned index, 1, puts Core and Column on Walls.
        int walls = doc.Layers.Add(new Layer { Name = "Walls", ParentLayerId = building.Id, Color = Color.Gray });
        int concrete = doc.Materials.Add(new Material { Name = "Concrete" });

        doc.Objects.Add(Brep.CreateFromMesh(Box(0, 10000, 4000, 3000), true),
            new ObjectAttributes { Name = "Core", LayerIndex = walls, MaterialIndex = concrete });

        var canopy = new Mesh();
        canopy.Vertices.Add(0, 0, 3000);
        canopy.Vertices.Add(10000, 0, 3000);
        canopy.Vertices.Add(10000, -2000, 2800);
        canopy.Vertices.Add(0, -2000, 2800);
        // This is a single quad wound 0, 3, 2, 1, which faces upwards. Each of its four edges
        // belongs to only one face, so this mesh is open.
        canopy.Faces.AddFace(0, 3, 2, 1);
        doc.Objects.Add(canopy, new ObjectAttributes
        {
            Name = "Canopy", ColorSource = ObjectColorSource.ColorFromObject, ObjectColor = Color.FromArgb(200, 40, 40)
        });

        doc.Objects.Add(new Extrusion(Box(12000, 500, 500, 3000)), new ObjectAttributes { Name = "Column", LayerIndex = walls });
        // GetObjectList skips this object unless its settings ask for hidden objects.
        doc.Objects.Add(SubD.CreateFromMesh(Box(-3000, 1000, 1000, 1000)), new ObjectAttributes { Name = "Hidden", Visible = false });
        return doc;
    }

    /// <summary>A closed box of quads, wound outwards, starting at (x, 0, 0).</summary>
    public static Mesh Box(double x, double width, double depth, double height)
    {
        var mesh = new Mesh();
        // The first four vertices ring the floor at z = 0 and the next four ring the top, so
        // vertex i + 4 sits above vertex i. Box(0, 10000, 4000, 3000) puts the floor at (0,0),
        // (10000,0), (10000,4000), (0,4000).
        foreach (var z in new[] { 0, height })
        {
            mesh.Vertices.Add(x, 0, z);
            mesh.Vertices.Add(x + width, 0, z);
            mesh.Vertices.Add(x + width, depth, z);
            mesh.Vertices.Add(x, depth, z);
        }
        // The floor runs 0, 3, 2, 1 so that it faces down and out. Each of the twelve edges then
        // lies in exactly two faces, which makes IsClosed true.
        mesh.Faces.AddFace(0, 3, 2, 1);
        mesh.Faces.AddFace(4, 5, 6, 7);
        mesh.Faces.AddFace(0, 1, 5, 4);
        mesh.Faces.AddFace(1, 2, 6, 5);
        mesh.Faces.AddFace(2, 3, 7, 6);
        mesh.Faces.AddFace(3, 0, 4, 7);
        return mesh;
    }
}
