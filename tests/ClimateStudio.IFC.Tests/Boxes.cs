/*
 * Builds in-memory element rows for the importer tests. Box makes an axis-aligned box mesh from
 * two opposite corners. Row wraps a mesh, which may be null, in an IfcElementData whose Name
 * copies the IFC type.
 */
using ClimateStudio.IFC;
using ClimateStudio.Objects.Geometry;

namespace ClimateStudio.IFC.Tests
{
    /// <summary>Hand-made rows with box meshes.</summary>
    internal static class Boxes
    {
        /// <summary>An axis-aligned box of 12 outward-facing triangles.</summary>
        public static CS3Mesh Box(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            var mesh = new CS3Mesh();
            for (int i = 0; i < 8; i++)
            {
                // Bit 0 of i picks x, bit 1 picks y and bit 2 picks z, so vertex 5 (binary 101) is
                // (x1, y0, z1).
                mesh.Vertices.Add(new CS3Point3d((i & 1) == 0 ? x0 : x1, (i & 2) == 0 ? y0 : y1, (i & 4) == 0 ? z0 : z1));
            }
            int[][] quads = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            foreach (int[] q in quads)
            {
                mesh.AddFace(q[0], q[1], q[2]);
                // Each quad splits along its q0–q2 diagonal, so six quads give the twelve
                // triangles.
                mesh.AddFace(q[0], q[2], q[3]);
            }
            return mesh;
        }

        public static IfcElementData Row(string ifcType, string category, CS3Mesh mesh, bool isExternal = false, string material = null)
        {
            return new IfcElementData { IfcType = ifcType, Category = category, Mesh = mesh, IsExternal = isExternal, Material = material, Name = ifcType };
        }
    }
}
