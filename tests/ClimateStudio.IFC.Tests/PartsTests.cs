/*
 * Unit tests for the import pieces. They cover category mapping and entity-type flags,
 * BimMeshFactory splitting meshes into planar solid faces and render triangles, IfcObjParser
 * reading OBJ groups, and IfcLoader grouping rows by category. Each test builds its input inline
 * or with Boxes, and the OBJ test uses a temporary file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClimateStudio.Objects.BIMElements;
using ClimateStudio.Objects.Geometry;
using Xunit;
using static ClimateStudio.IFC.Tests.Boxes;

namespace ClimateStudio.IFC.Tests
{
    public class PartsTests
    {
        [Fact]
        public void Categories_MapFilterAndSelectEntities()
        {
            Assert.Equal(900000, (int)IfcToBimDb.FilterCategory(Row("IfcSpace", null, null)));
            // The opening element is filtered by its IFC type even though its category is "walls".
            Assert.Equal(999999, (int)IfcToBimDb.FilterCategory(Row("IfcOpeningElement", "walls", null)));
            Assert.Equal(CS3PreBuiltCategories.ExternalWalls, IfcToBimDb.FilterCategory(Row("IfcWall", "Walls", null, isExternal: true)));
            Assert.True(IfcToBimDb.TryMapCategory(Row("IfcDoor", "Windows & Doors", null), out var door));
            Assert.Equal(CS3PreBuiltCategories.DoorsExterior, door);
            Assert.True(IfcToBimDb.TryMapCategory(Row("IfcBeam", "Beams", null), out var beam));
            // A category with no specific mapping still maps, falling back to GenericModel.
            Assert.Equal(CS3PreBuiltCategories.GenericModel, beam);

            var walls = IfcToBimDb.EntityTypesFor(new[] { CS3PreBuiltCategories.Walls });
            Assert.Equal(new[] { "IfcBuildingElementPart", "IfcBuildingStorey", "IfcMember", "IfcWall", "IfcWallStandardCase" }, walls.ToStringList());
            // The same numeric category that FilterCategory gives a space selects the IfcSpace
            // entity type here.
            Assert.True(IfcToBimDb.EntityTypesFor(new[] { (CS3PreBuiltCategories)900000 }).HasFlag(IfcEntityType.IfcSpace));
        }

        [Fact]
        public void Presets_ListEntityNamesInValueOrder()
        {
            // An OR'd flag value has no operand order, so ToStringList imposes its own order,
            // putting IfcDoor before IfcWall.
            Assert.Equal(new[] { "IfcDoor", "IfcWall" }, (IfcEntityType.IfcWall | IfcEntityType.IfcDoor).ToStringList());
            Assert.Empty(IfcEntityType.None.ToStringList());
            Assert.Equal(new[] { "IfcDoor", "IfcOpeningElement", "IfcRoof", "IfcSlab", "IfcSpace", "IfcWall", "IfcWallStandardCase", "IfcWindow" },
                IfcEntityTypeExtensions.Presets.Default.ToStringList());
        }

        [Fact]
        public void MeshFactory_SplitsABoxIntoSixPlanarFaces()
        {
            CS3GeometryElement element = BimMeshFactory.ToGeometryElement(Box(0, 0, 0, 2, 3, 4), "guid");
            Assert.Equal("guid", element.SourceElementUniqueID);
            // Coplanar triangles are merged: the box's twelve triangles become six faces, each
            // with four vertices and two triangles.
            Assert.Equal(6, element.Solid.SolidFaces.Count);
            Assert.All(element.Solid.SolidFaces, f =>
            {
                Assert.Equal(-9999, f.Material);
                Assert.Equal(6, f.Mesh.TriangleIndices.Count);
                Assert.Equal(4, f.Mesh.Vertices.Count);
            });
            // An empty mesh gives no solid at all, not an empty one.
            Assert.Null(BimMeshFactory.ToBimSolid(new CS3Mesh()));
        }

        [Fact]
        public void RenderMesh_SplitsQuadsAlongTheFirstDiagonal()
        {
            var quad = new CS3Mesh();
            foreach (var (x, y) in new[] { (0, 0), (1, 0), (1, 1), (0, 1) }) quad.Vertices.Add(new CS3Point3d(x, y, 0));
            quad.AddFace(0, 1, 2, 3);
            // Quad (0,1,2,3) becomes triangles (0,1,2) and (0,2,3).
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, BimMeshFactory.ToRenderMesh(quad).TriangleIndices);
            Assert.Single(BimMeshFactory.ToBimSolid(quad).SolidFaces);
        }

        [Fact]
        public void ObjParser_ReadsGroupsQuadsAndPolygons()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, string.Join("\n",
                "v 0 0 0", "v 1 0 0", "v 1 1 0", "v 0 1 0", "v 0.5 1.5 0",
                "f 1 2 3", "g A", "f 1/1/1 2/2/2 3/3/3 4/4/4", "f 1 2 9",
                "g B", "f 1 2 3 5 4", "g B", "f 3 2 1"));
            Dictionary<string, CS3Mesh> meshes = IfcObjParser.Parse(path);
            File.Delete(path);

            // The face before the first "g" belongs to no group and is dropped, and the repeated
            // "g B" still yields a single B key.
            Assert.Equal(new[] { "A", "B" }, meshes.Keys);
            // In A, "f 1 2 9" names a vertex that does not exist, so only the quad survives, with
            // its v/vt/vn tokens read by vertex index.
            CS3MeshFace quad = Assert.Single(meshes["A"].Faces);
            Assert.Equal(3, quad.D);
            Assert.Equal(6, meshes["A"].Vertices.Count);
            Assert.Single(meshes["B"].Faces);
            // The file was deleted above, so the parser returns an empty dictionary rather than
            // throwing.
            Assert.Empty(IfcObjParser.Parse(path));
        }

        [Fact]
        public void Loader_GroupsByCategoryInFirstAppearanceOrder()
        {
            var rows = new List<IfcElementData> { Row("IfcSlab", "Floors/Slabs", null), Row("IfcSpace", null, null), Row("IfcSlab", "Floors/Slabs", null) };
            var groups = IfcLoader.GroupByCategory(rows);
            // Keys keep first-appearance order, and a null category goes under "Uncategorized".
            Assert.Equal(new[] { "Floors/Slabs", "Uncategorized" }, groups.Keys);
            Assert.Equal(2, groups["Floors/Slabs"].Count);
        }
    }
}
