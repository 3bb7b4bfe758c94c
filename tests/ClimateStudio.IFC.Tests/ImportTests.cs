/*
 * Runs whole imports through IfcToBimDb.Convert with an executable found in the repository's stubs
 * folder. Import sets the executable through an environment variable. It then writes the IFC text
 * to a temporary folder, converts it and deletes the folder. The tests check the sample model end
 * to end, the log reasons when conversion fails, and IfcXmlParser on a hand-written XML file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ClimateStudio.Objects.BIMElements;
using ClimateStudio.Objects.Geometry;
using Xunit;

namespace ClimateStudio.IFC.Tests
{
    /// <summary>Full imports through the IfcConvert stand-in in stubs/ (run `npm ci` there first).</summary>
    public class ImportTests
    {
        private static string Root()
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        private static CS3BIMDB Import(string executable, string ifcText, StringBuilder log)
        {
            // This sets a process-wide environment variable, and it stays set after the call, so
            // every later Convert in this process uses the last executable given.
            Environment.SetEnvironmentVariable(IfcConvertRunner.ExecutableEnvVar, executable);
            string dir = Directory.CreateTempSubdirectory().FullName;
            string ifcPath = Path.Combine(dir, "model.ifc");
            File.WriteAllText(ifcPath, ifcText);
            // Only the out database is used, and it is null when conversion fails.
            IfcToBimDb.Convert(ifcPath, null, out CS3BIMDB db, log);
            Directory.Delete(dir, true);
            return db;
        }

        [Fact]
        public void Convert_ImportsTheSampleThroughIfcConvert()
        {
            string root = Root();
            var log = new StringBuilder();
            CS3BIMDB db = Import(Path.Combine(root, "stubs", "IfcConvert"), File.ReadAllText(Path.Combine(root, "examples", "sample.ifc")), log);

            // The sample gives twelve meshes matched to twelve elements.
            Assert.Contains("12 meshes, 12 elements", log.ToString());
            RoomLevel level = Assert.Single(db.Levels);
            Assert.Equal(new[] { "101", "102" }, level.Rooms.Select(r => r.Name));
            Assert.Equal(new[] { 26.88, 26.32 }, level.Rooms.Select(r => r.Area));
            Assert.Equal(new[] { "Office", "Circulation" }, level.Rooms.Select(r => r.SpaceUse));
            // The box of room 101 spans 0.2..5 by 0.2..5.8 and stands 3 m tall, Z up.
            List<CS3Point3d> points = level.RoomSolids[0].Solid.SolidFaces.SelectMany(f => f.Mesh.Vertices).ToList();
            Assert.Equal(new[] { 0.2, 0.2, 0.0, 5.0, 5.8, 3.0 },
                new[] { points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z), points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z) }.Select(x => Math.Round(x, 6)));
            // The three walls carry their IFC type names, while the slab, roof, window and door
            // carry their entity names as Type.
            Assert.Equal(new[] { "Exterior Concrete 200", "Exterior Timber 200", "Interior 100", "IfcSlab", "IfcRoof", "IfcWindow", "IfcDoor" },
                db.FamilyTypes.Select(f => f.Type));
            Assert.Equal("Timber frame wall with exterior insulation", db.FamilyTypes[1].ConstructionSystem.Construction.Name);
        }

        [Fact]
        public void Convert_ReturnsNullWithTheRunnersReason()
        {
            var log = new StringBuilder();
            Assert.Null(Import(Path.Combine(Root(), "stubs", "IfcConvert"), "not an IFC file", log));
            // Text that is not IFC makes the executable exit with code 1, and the log keeps that
            // reason.
            Assert.Contains("IfcConvert obj exited 1: ", log.ToString());

            // The log is cleared so that StartsWith sees only the missing-executable message.
            log.Clear();
            Assert.Null(Import(Path.Combine(Root(), "stubs", "missing"), "not an IFC file", log));
            Assert.StartsWith("IfcConvert executable not found", log.ToString());
        }

        [Fact]
        public void XmlParser_FiltersLinksAndCategorisesParts()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, @"<ifc xmlns:xlink='http://www.w3.org/1999/xlink'>
  <properties><IfcPropertySet id='1' Name='Pset_WallCommon'><IfcPropertySingleValue Name='IsExternal' NominalValue='TRUE'/></IfcPropertySet></properties>
  <types><IfcWallType id='2' Name='Generic 200'/></types>
  <materials><IfcMaterial id='3' Name='Brick'/><IfcMaterial id='4' Name='Plaster'/></materials>
  <decomposition><IfcBuildingStorey id='9' Name='L1'>
    <IfcWall id='10' GlobalId='W' Name='Wall' ObjectType='Basic Wall'><link xlink:href='#1'/><link xlink:href='#2'/><link xlink:href='#3'/><link xlink:href='#4'/>
      <IfcMember id='11'/><IfcBuildingElementPart id='12'/></IfcWall>
    <IfcCurtainWall id='20'><IfcMember id='21'/></IfcCurtainWall><IfcMember id='30'/><IfcSpace id='40' LongName='Hall'/>
  </IfcBuildingStorey></decomposition></ifc>");
            var meshes = new Dictionary<string, CS3Mesh> { ["W"] = new CS3Mesh() };
            var include = new List<string> { "IfcWall", "IfcMember", "IfcBuildingElementPart", "IfcSpace" };
            // The wall links by xlink:href to a property set, a type and two materials. Only the
            // first material, Brick, is kept.
            List<IfcElementData> rows = IfcXmlParser.Parse(path, meshes, include);
            File.Delete(path);

            // Rows follow document order. The curtain wall and the storey are not in the include
            // list, so they give no rows, but the member inside the curtain wall still does.
            Assert.Equal(new[] { 10, 11, 12, 21, 30, 40 }, rows.Select(r => r.StepId));
            IfcElementData wall = rows[0];
            Assert.Same(meshes["W"], wall.Mesh);
            Assert.True(wall.IsExternal);
            Assert.Equal(("Basic Wall", "Generic 200", "Brick", "IfcBuildingStorey"), (wall.Family, wall.Type, wall.Material, wall.ParentIfcType));
            // Category depends on the parent: members and parts inside the wall count as Walls. A
            // member inside the curtain wall becomes CurtainWallFrame, a loose member becomes
            // Columns, and the space gets none.
            Assert.Equal(new[] { "Walls", "Walls", "Walls", "CurtainWallFrame", "Columns", null }, rows.Select(r => r.Category));
            Assert.Equal("Hall", rows[5].Properties["LongName"]);
            // Meshes are matched by GlobalId, and the space has none, so it gets no mesh.
            Assert.Null(rows[5].Mesh);
            // The file is gone by now, so the same include list gives no rows.
            Assert.Empty(IfcXmlParser.Parse(path, meshes, include));
        }
    }
}
