/*
 * The IFC entities that an import can ask IfcConvert for. Each member's name is the entity name
 * passed on IfcConvert's command line. The values ascend in alphabetical order of the names, so
 * ToStringList gives IfcDoor before IfcWall.
 */
using System;

namespace ClimateStudio.IFC
{
    [Flags]
    public enum IfcEntityType : long
    {
        None = 0,
        IfcBeam = 1 << 0,
        IfcBuildingElementPart = 1 << 1,
        IfcBuildingElementProxy = 1 << 2,
        IfcBuildingStorey = 1 << 3,
        IfcColumn = 1 << 4,
        IfcCovering = 1 << 5,
        IfcCurtainWall = 1 << 6,
        IfcDoor = 1 << 7,
        IfcMember = 1 << 8,
        IfcOpeningElement = 1 << 9,
        IfcPlate = 1 << 10,
        IfcRoof = 1 << 11,
        IfcSlab = 1 << 12,
        IfcSpace = 1 << 13,
        IfcWall = 1 << 14,
        IfcWallStandardCase = 1 << 15,
        IfcWindow = 1 << 16,
    }
}
