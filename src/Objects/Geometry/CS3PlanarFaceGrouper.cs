/*
 * Splits a mesh into planar groups. A face joins the first group whose unit normal lies within
 * the angle tolerance of its own and whose plane offset (normal · point) lies within the distance
 * tolerance; otherwise it starts a new group. Faces with no area have no plane and are dropped.
 * Each group is a mesh of its own, holding only the vertices its faces use.
 */
using System;
using System.Collections.Generic;

namespace ClimateStudio.Objects.Geometry
{
    public static class CS3PlanarFaceGrouper
    {
        public static IEnumerable<CS3Mesh> GroupByPlane(CS3Mesh mesh, double angleToleranceDegrees, double distanceTolerance)
        {
            double minCos = Math.Cos(angleToleranceDegrees * Math.PI / 180.0);
            var groups = new List<(CS3Vector3d normal, double offset, CS3Mesh mesh, Dictionary<int, int> indexMap)>();

            foreach (CS3MeshFace face in mesh.Faces)
            {
                int[] corners = face.IsQuad ? new[] { face.A, face.B, face.C, face.D.Value } : new[] { face.A, face.B, face.C };
                CS3Vector3d normal = NewellNormal(mesh.Vertices, corners);
                if (normal.Length < 1e-12) continue;
                normal = normal / normal.Length;
                double offset = normal.Dot(mesh.Vertices[face.A] - CS3Point3d.Origin);

                int g = groups.FindIndex(x => x.normal.Dot(normal) >= minCos && Math.Abs(x.offset - offset) <= distanceTolerance);
                if (g < 0)
                {
                    groups.Add((normal, offset, new CS3Mesh(), new Dictionary<int, int>()));
                    g = groups.Count - 1;
                }

                var (_, _, target, indexMap) = groups[g];
                var local = new int[corners.Length];
                for (int i = 0; i < corners.Length; i++)
                {
                    if (!indexMap.TryGetValue(corners[i], out local[i]))
                    {
                        target.Vertices.Add(mesh.Vertices[corners[i]]);
                        local[i] = indexMap[corners[i]] = target.Vertices.Count - 1;
                    }
                }
                if (local.Length == 4) target.AddFace(local[0], local[1], local[2], local[3]);
                else target.AddFace(local[0], local[1], local[2]);
            }

            var result = new List<CS3Mesh>();
            foreach (var group in groups) result.Add(group.mesh);
            return result;
        }

        /// <summary>Newell's normal of a polygon: its length is twice the polygon's area.</summary>
        private static CS3Vector3d NewellNormal(List<CS3Point3d> vertices, int[] corners)
        {
            double x = 0, y = 0, z = 0;
            for (int i = 0; i < corners.Length; i++)
            {
                CS3Point3d p = vertices[corners[i]];
                CS3Point3d q = vertices[corners[(i + 1) % corners.Length]];
                x += (p.Y - q.Y) * (p.Z + q.Z);
                y += (p.Z - q.Z) * (p.X + q.X);
                z += (p.X - q.X) * (p.Y + q.Y);
            }
            return new CS3Vector3d(x, y, z);
        }
    }
}
