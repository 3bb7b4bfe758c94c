/*
 * Meshes. CS3Mesh holds triangles and quads as they are read; CS3RenderMesh holds triangles only,
 * as three indices each. Both keep their vertices in the shared CS3RenderPrimitive base, which
 * computes the axis-aligned bounding box.
 */
using System.Collections.Generic;

namespace ClimateStudio.Objects.Geometry
{
    public class CS3BoundingBox
    {
        public CS3Point3d Min { get; set; }
        public CS3Point3d Max { get; set; }
    }

    public abstract class CS3RenderPrimitive
    {
        public List<CS3Point3d> Vertices { get; protected set; } = new List<CS3Point3d>();

        /// <summary>
        /// The smallest box holding every vertex. A primitive with no vertices gives an inverted
        /// box, Min at +infinity and Max at -infinity.
        /// </summary>
        public CS3BoundingBox GetBoundingBox()
        {
            double minX = double.PositiveInfinity, minY = double.PositiveInfinity, minZ = double.PositiveInfinity;
            double maxX = double.NegativeInfinity, maxY = double.NegativeInfinity, maxZ = double.NegativeInfinity;
            foreach (CS3Point3d v in Vertices)
            {
                if (v.X < minX) minX = v.X;
                if (v.Y < minY) minY = v.Y;
                if (v.Z < minZ) minZ = v.Z;
                if (v.X > maxX) maxX = v.X;
                if (v.Y > maxY) maxY = v.Y;
                if (v.Z > maxZ) maxZ = v.Z;
            }
            return new CS3BoundingBox { Min = new CS3Point3d(minX, minY, minZ), Max = new CS3Point3d(maxX, maxY, maxZ) };
        }
    }

    /// <summary>A triangle (D is null) or a quad, as indices into its mesh's vertices.</summary>
    public class CS3MeshFace
    {
        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }
        public int? D { get; set; }
        public bool IsQuad => D.HasValue;
    }

    public class CS3Mesh : CS3RenderPrimitive
    {
        public List<CS3MeshFace> Faces { get; } = new List<CS3MeshFace>();

        public void AddFace(int a, int b, int c)
        {
            Faces.Add(new CS3MeshFace { A = a, B = b, C = c });
        }

        public void AddFace(int a, int b, int c, int d)
        {
            Faces.Add(new CS3MeshFace { A = a, B = b, C = c, D = d });
        }

        /// <summary>
        /// Applies <paramref name="matrix"/> to every vertex. With <paramref name="duplicate"/>
        /// false this mesh is moved in place and returned; with true it is left as it is and a
        /// moved copy is returned.
        /// </summary>
        public CS3Mesh Transform(CS3TransformMatrix matrix, bool duplicate)
        {
            CS3Mesh target = this;
            if (duplicate)
            {
                target = new CS3Mesh();
                foreach (CS3MeshFace f in Faces) target.Faces.Add(new CS3MeshFace { A = f.A, B = f.B, C = f.C, D = f.D });
            }
            var moved = new List<CS3Point3d>(Vertices.Count);
            foreach (CS3Point3d v in Vertices) moved.Add(matrix.Apply(v));
            target.Vertices = moved;
            return target;
        }
    }

    public class CS3RenderMesh : CS3RenderPrimitive
    {
        /// <summary>Three indices into Vertices for each triangle.</summary>
        public List<int> TriangleIndices { get; }

        public CS3RenderMesh(List<CS3Point3d> vertices, List<int> triangleIndices)
        {
            Vertices = vertices;
            TriangleIndices = triangleIndices;
        }
    }
}
