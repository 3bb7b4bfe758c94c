/*
 * Imports the IFC file named on the command line with the default options and prints the log,
 * each level with its rooms, and each family type with its construction and U-value.
 */
using ClimateStudio.Data.Constructions.Opaque;
using ClimateStudio.IFC;
using ClimateStudio.Objects.BIMElements;
using System;
using System.Text;

public static class Program
{
    public static int Main(string[] args)
    {
        var log = new StringBuilder();
        var doc = IfcToBimDb.Convert(args[0], new IfcImportOptions(), out CS3BIMDB db, log);
        Console.Write(log);
        if (doc == null) return 1;

        foreach (RoomLevel level in db.Levels)
        {
            Console.WriteLine($"Level {level.Name} at {level.Elevation:0.##} m");
            foreach (CS3Room room in level.Rooms)
            {
                Console.WriteLine($"  {room.Name}: {room.Area:0.##} m2, {room.SpaceUse}");
            }
        }
        foreach (CS3FamilyType type in db.FamilyTypes)
        {
            var construction = type.ConstructionSystem?.Construction;
            string uValue = construction is CS3OpaqueConstruction opaque ? $", U = {opaque.UValue:0.###} W/m2K" : "";
            Console.WriteLine($"{type.Category} / {type.Family} / {type.Type}: {construction?.Name}{uValue}");
        }
        return 0;
    }
}
