/*
 * Turns imported meshes into solids made of planar faces. ToGeometryElement calls ToBimSolid,
 * which splits the mesh into planar groups with CS3PlanarFaceGrouper and passes each group through
 * ToRenderMesh to get one triangle mesh per face. Groups that give no triangles are dropped. No
 * state is kept between calls.
 */
using ClimateStudio.Objects.BIMElements;
using ClimateStudio.Objects.Geometry;
using System.Collections.Generic;

namespace ClimateStudio.IFC
{
    /// <summary>
    /// Shared mesh→solid converter for mesh-to-BIM features.
    /// </summary>
    public static class BimMeshFactory
    {
        /// <summary>
        /// Splits a closed mesh into one BIMFace per planar face group. Returns null
        /// for a null mesh, one with fewer than 3 vertices / no faces, or one whose
        /// groups yield no render geometry. <paramref name="material"/> is
        /// applied to every resulting face (defaults to the -9999 sentinel).
        /// </summary>
        public static BIMSolid ToBimSolid(CS3Mesh mesh, int material = -9999)
        {
            if (mesh == null || mesh.Vertices == null || mesh.Vertices.Count < 3 || mesh.Faces == null || mesh.Faces.Count == 0)
            {
                return null;
            }

            var solid = new BIMSolid();
            // Each group is itself a CS3Mesh. The 1.0 and 0.01 arguments are fixed here, so
            // callers cannot change how the grouping is done.
            foreach (var group in CS3PlanarFaceGrouper.GroupByPlane(mesh, 1.0, 0.01))
            {
                var faceMesh = ToRenderMesh(group);
                if (faceMesh == null)
                {
                    continue;
                }
                solid.SolidFaces.Add(new BIMFace(faceMesh) { Material = material });
            }

            // A mesh whose groups all fail to convert gives null rather than an empty solid, so
            // callers only need a null check.
            return solid.SolidFaces.Count == 0 ? null : solid;
        }

        /// <summary>
        /// Wraps a closed mesh as a CS3GeometryElement: <see cref="ToBimSolid"/> with
        /// <paramref name="normal"/> and the source identifier carried forward.
        /// Returns null when <see cref="ToBimSolid"/> produces nothing.
        /// </summary>
        public static CS3GeometryElement ToGeometryElement(CS3Mesh mesh, string sourceUniqueId, CS3Vector3d normal = default(CS3Vector3d))
        {
            // No material is passed, so every face gets the default material.
            var solid = ToBimSolid(mesh);
            if (solid == null)
            {
                return null;
            }
            return new CS3GeometryElement(solid)
            {
                SourceElementUniqueID = sourceUniqueId,
                Normal = normal
            };
        }

        /// <summary>
        /// Converts a <see cref="CS3Mesh"/> into a triangle-only render mesh.
        /// Returns null when the source has no geometry.
        /// </summary>
        public static CS3RenderMesh ToRenderMesh(CS3Mesh mesh)
        {
            if (mesh == null || mesh.Vertices == null || mesh.Vertices.Count < 3)
            {
                return null;
            }

            // Vertices are copied in their original order, so the face indices stay valid without
            // remapping.
            var verts = new List<CS3Point3d>(mesh.Vertices.Count);
            foreach (var v in mesh.Vertices)
            {
                verts.Add(new CS3Point3d(v.X, v.Y, v.Z));
            }

            var indices = new List<int>();
            foreach (var f in mesh.Faces)
            {
                indices.Add(f.A);
                indices.Add(f.B);
                indices.Add(f.C);
                // A quad becomes two triangles that share the A–C diagonal. For example, quad
                // 0,1,2,3 gives triangles 0,1,2 and 0,2,3.
                if (f.IsQuad)
                {
                    // Split quad into a second triangle: (A, C, D)
                    indices.Add(f.A);
                    indices.Add(f.C);
                    indices.Add(f.D.Value);
                }
            }

            // A mesh that has vertices but no faces stops here, so a non-null result always holds
            // at least one triangle.
            if (indices.Count == 0)
            {
                return null;
            }

            return new CS3RenderMesh(verts, indices);
        }
    }
}
