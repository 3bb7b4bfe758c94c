/*
 * Checks that IfcToBimDb.BuildFromElements turns hand-made rows into a BIM database. It covers
 * levels and rooms built from space boxes, unit scaling, level grouping, and family types and
 * layers by category. It also covers how a construction is picked from category, external flag and
 * material. Every test goes through Build, which also checks that the returned document holds
 * exactly that one database.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ClimateStudio.Data.Constructions.Opaque;
using ClimateStudio.Objects.BIMElements;
using Xunit;
using static ClimateStudio.IFC.Tests.Boxes;

namespace ClimateStudio.IFC.Tests
{
    public class IfcToBimDbTests
    {
        private static CS3BIMDB Build(List<IfcElementData> rows, IfcImportOptions options, StringBuilder log = null)
        {
            // A null log becomes a fresh builder, so tests that ignore the log text need not pass
            // one.
            var doc = IfcToBimDb.BuildFromElements(rows, options, out CS3BIMDB db, log ?? new StringBuilder());
            Assert.Same(db, Assert.Single(doc.bimDBs));
            return db;
        }

        [Fact]
        public void BuildFromElements_MakesLevelsRoomsAndLayers()
        {
            var office = Row("IfcSpace", null, Box(0, 0, 0.0, 4, 5, 3));
            office.Properties["GrossFloorArea"] = "IFCAREAMEASURE(20)";
            office.Properties["OccupancyType"] = " Open office ";
            var rows = new List<IfcElementData>
            {
                office,
                Row("IfcSpace", null, Box(5, 0, 0.2, 9, 5, 3)),
                Row("IfcWall", "Walls", Box(0, -0.2, 0, 9, 0, 3), isExternal: true, material: "Timber stud"),
                Row("IfcWall", "Walls", Box(4, 0, 0, 4.1, 5, 3)),
                Row("IfcSlab", "Floors/Slabs", Box(0, 0, -0.2, 9, 5, 0)),
                Row("IfcWindow", "Windows & Doors", Box(1, -0.2, 1, 2, 0, 2)),
                Row("IfcOpeningElement", null, Box(1, -0.2, 1, 2, 0, 2)),
            };
            var log = new StringBuilder();
            // Of the seven rows, the two spaces become rooms and the opening row yields no family
            // type, which leaves four family types.
            CS3BIMDB db = Build(rows, null, log);

            RoomLevel level = Assert.Single(db.Levels);
            // Space floors at 0.0 and 0.2 fall into one level whose elevation is their midpoint,
            // 0.1, under the default tolerance.
            Assert.Equal("Level 0.1m", level.Name);
            Assert.Equal(0.1, level.Elevation, 9);
            Assert.Equal(2, level.Rooms.Count);
            Assert.Equal(20, level.Rooms[0].Area);
            // The padded " Open office " occupancy is trimmed and mapped to "Office", and
            // "IFCAREAMEASURE(20)" is read as the area 20.
            Assert.Equal("Office", level.Rooms[0].SpaceUse);
            // Family types follow row order, and the external wall gets its own ExternalWalls type
            // ahead of the interior Walls type.
            Assert.Equal(new[] { CS3PreBuiltCategories.ExternalWalls, CS3PreBuiltCategories.Walls, CS3PreBuiltCategories.Floors, CS3PreBuiltCategories.Windows },
                db.FamilyTypes.Select(f => f.Category));
            Assert.All(db.Layers, l => Assert.All(l.Elements, e => Assert.Equal(l.Category, db.GetFamilyType(e.FamilyType).Category)));
            Assert.Contains("2 room(s) across 1 level(s), 3 opaque + 1/1 fenestration", log.ToString());

            // "Timber stud" on the external wall gives it a framed construction with indicators.
            var wall = Assert.IsType<CS3OpaqueConstruction>(db.FamilyTypes[0].ConstructionSystem.Construction);
            Assert.Equal("Timber frame wall with exterior insulation", wall.Name);
            Assert.InRange(wall.UValue, 0.2, 0.3);
            Assert.Equal(1 / wall.UValue, wall.RValue, 9);
            // The interior wall has no material, so it gets no construction.
            Assert.Null(db.FamilyTypes[1].ConstructionSystem.Construction);
        }

        [Fact]
        public void BuildFromElements_ScalesMillimetreMeshes()
        {
            var rows = new List<IfcElementData> { Row("IfcSpace", null, Box(0, 0, 3000, 4000, 5000, 6000)) };
            CS3BIMDB db = Build(rows, new IfcImportOptions { UnitScale = 0.001 });
            Assert.Equal("Level 3.0m", Assert.Single(db.Levels).Name);
            // The assertion reads the caller's own row, so scaling rewrites the input mesh in
            // place: 4000 × 0.001 gives 4.0.
            Assert.Equal(4.0, rows[0].Mesh.GetBoundingBox().Max.X, 9);
        }

        [Fact]
        public void Levels_GroupWithinTolerance()
        {
            var rows = new[] { 3.0, 3.2, 3.3 }.Select(z => Row("IfcSpace", null, Box(0, 0, z, 1, 1, z + 2))).ToList();
            CS3BIMDB db = Build(rows, new IfcImportOptions { LevelGroupingTolerance = 0.5 });
            // With tolerance 0.5, floors at 3.0 and 3.2 share the level "3.1m", but 3.3 starts its
            // own level even though it is only 0.3 above 3.0.
            Assert.Equal(new[] { 2, 1 }, db.Levels.Select(l => l.Rooms.Count));
            Assert.Equal(new[] { "Level 3.1m", "Level 3.3m" }, db.Levels.Select(l => l.Name));
        }

        [Theory]
        [InlineData("IfcWall", "Walls", true, "Brick", "Masonry wall with exterior insulation")]
        [InlineData("IfcWall", "Walls", false, "Timber", "Timber frame partition")]
        [InlineData("IfcWall", "Walls", false, "Concrete", null)]
        [InlineData("IfcWall", "Walls", true, "Steel stud", null)]
        [InlineData("IfcRoof", "Roofs", false, "Wood", "Timber frame roof with exterior insulation")]
        [InlineData("IfcRoof", "Roofs", false, "Concrete", "Concrete roof")]
        [InlineData("IfcSlab", "Floors/Slabs", false, "Cast in place concrete", "Concrete slab floor")]
        [InlineData("IfcSlab", "Floors/Slabs", false, "Timber", null)]
        [InlineData("IfcCovering", "Ceilings", false, "Concrete", "Concrete slab")]
        [InlineData("IfcColumn", "Columns", false, "Concrete", null)]
        public void Construction_IsChosenByCategoryAndMaterial(string ifcType, string category, bool external, string material, string expected)
        {
            CS3BIMDB db = Build(new List<IfcElementData> { Row(ifcType, category, Box(0, 0, 0, 1, 1, 1), external, material) }, null);
            // A null expected name means no construction fits, as for an interior concrete wall, a
            // steel stud wall, a timber slab or a concrete column.
            Assert.Equal(expected, db.FamilyTypes.Single().ConstructionSystem.Construction?.Name);
        }
    }
}
