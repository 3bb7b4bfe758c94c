/*
 * Reads the OBJ output line by line into one CS3Mesh for each named group or object. Vertex lines
 * feed a single list for the whole file, because face indices refer to it. Each face copies the
 * vertices it uses into the current mesh, so a vertex used by several faces is stored once for
 * each face. A mesh is stored when the next g or o line starts, or at the end of the file. A
 * missing file gives an empty dictionary.
 */
using ClimateStudio.Objects.Geometry;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ClimateStudio.IFC
{
    public static class IfcObjParser
    {
        /// <summary>
        /// Parses an OBJ file into a dictionary of meshes keyed by GUID.
        /// </summary>
        public static Dictionary<string, CS3Mesh> Parse(string objFilePath)
        {
            var meshes = new Dictionary<string, CS3Mesh>();
            if (!File.Exists(objFilePath))
            {
                return meshes;
            }

            var globalVertices = new List<CS3Point3d>();
            CS3Mesh currentMesh = null;
            string currentGroup = null;

            foreach (var line in File.ReadLines(objFilePath))
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                // Tokens are split on spaces only, so a tab-separated line stays as one token.
                var parts = line.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                {
                    continue;
                }

                string type = parts[0];

                switch (type)
                {
                    case "v": // Vertex
                        if (parts.Length >= 4)
                        {
                            // The invariant culture keeps the decimal point fixed whatever the
                            // system locale is. A malformed number throws and ends the whole
                            // parse.
                            double x = double.Parse(parts[1], CultureInfo.InvariantCulture);
                            double y = double.Parse(parts[2], CultureInfo.InvariantCulture);
                            double z = double.Parse(parts[3], CultureInfo.InvariantCulture);
                            globalVertices.Add(new CS3Point3d(x, y, z));
                        }
                        break;

                    case "g": // Group / Object Start
                    case "o":
                        if (currentMesh != null && !string.IsNullOrEmpty(currentGroup))
                        {
                            // This is an assignment, not Add, so a repeated group name keeps only
                            // its last mesh instead of throwing.
                            meshes[currentGroup] = currentMesh;
                        }

                        currentMesh = new CS3Mesh();
                        // Only the first token after g or o becomes the name. A group with no name
                        // still collects faces but is never stored.
                        currentGroup = parts.Length > 1 ? parts[1] : null;
                        break;

                    case "f": // Face
                        // Face lines that come before the first g or o line are ignored.
                        if (currentMesh == null)
                        {
                            break;
                        }

                        // Collect all local indices for this face
                        List<int> faceIndices = new List<int>();

                        for (int i = 1; i < parts.Length; i++)
                        {
                            // Only the vertex index is read from a v/vt/vn triple.
                            string vertexData = parts[i].Split('/')[0];

                            if (int.TryParse(vertexData, out int gIdx))
                            {
                                // OBJ indices start at 1, so "f 5/1/1 6 7" uses list entries 4, 5
                                // and 6. Negative (relative) indices and out-of-range indices are
                                // skipped.
                                int idx = gIdx - 1;
                                if (idx >= 0 && idx < globalVertices.Count)
                                {
                                    currentMesh.Vertices.Add(globalVertices[idx]);
                                    faceIndices.Add(currentMesh.Vertices.Count - 1);
                                }
                            }
                        }

                        // Create Faces (Triangle or Quad)
                        if (faceIndices.Count == 3)
                        {
                            // Skipped indices reduce the count, so a quad with one bad index
                            // becomes a triangle. With fewer than three valid indices the copied
                            // vertices stay in the mesh but no face is added.
                            currentMesh.AddFace(faceIndices[0], faceIndices[1], faceIndices[2]);
                        }
                        else if (faceIndices.Count == 4)
                        {
                            currentMesh.AddFace(faceIndices[0], faceIndices[1], faceIndices[2], faceIndices[3]);
                        }
                        else if (faceIndices.Count > 4)
                        {
                            // Fan Triangulation for n-gons
                            for (int k = 1; k < faceIndices.Count - 1; k++)
                            {
                                // Fans out from the first vertex. For example, a pentagon 0..4
                                // gives triangles (0,1,2), (0,2,3) and (0,3,4), which suits convex
                                // polygons.
                                currentMesh.AddFace(faceIndices[0], faceIndices[k], faceIndices[k + 1]);
                            }
                        }
                        break;
                }
            }

            // Add the last mesh
            if (currentMesh != null && !string.IsNullOrEmpty(currentGroup))
            {
                // Without this last step the final group in the file would not be stored.
                meshes[currentGroup] = currentMesh;
            }

            return meshes;
        }
    }
}
