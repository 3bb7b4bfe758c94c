/*
 * Maps combinations of IfcEntityType flags to the entity names passed to IfcConvert, and offers
 * preset combinations. The presets are expression-bodied, so each read builds the value again.
 */
using System;
using System.Collections.Generic;

namespace ClimateStudio.IFC
{
    public static class IfcEntityTypeExtensions
    {
        /// <summary>
        /// Named filter sets for the common cases, so a caller doesn't have to
        /// know IfcConvert's entity-name strings.
        /// </summary>
        public static class Presets
        {
            public static IfcEntityType EnergyModel =>
                IfcEntityType.IfcBuildingStorey | IfcEntityType.IfcSpace | IfcEntityType.IfcWall
                | IfcEntityType.IfcWallStandardCase | IfcEntityType.IfcCurtainWall | IfcEntityType.IfcSlab
                | IfcEntityType.IfcCovering | IfcEntityType.IfcRoof | IfcEntityType.IfcWindow
                | IfcEntityType.IfcDoor | IfcEntityType.IfcBuildingElementPart;

            public static IfcEntityType Default =>
                IfcEntityType.IfcSpace | IfcEntityType.IfcWall | IfcEntityType.IfcWallStandardCase
                | IfcEntityType.IfcSlab | IfcEntityType.IfcRoof | IfcEntityType.IfcOpeningElement
                | IfcEntityType.IfcWindow | IfcEntityType.IfcDoor;

            /// <summary>
            /// BimDb holds every EnergyModel type plus columns, beams, members, plates and proxies.
            /// Default is not a subset of EnergyModel: it adds IfcOpeningElement and leaves out
            /// storeys, curtain walls, coverings and parts.
            /// </summary>
            public static IfcEntityType BimDb =>
                EnergyModel | IfcEntityType.IfcColumn | IfcEntityType.IfcBeam | IfcEntityType.IfcMember
                | IfcEntityType.IfcPlate | IfcEntityType.IfcBuildingElementProxy;
        }

        public static IEnumerable<string> ToStringList(this IfcEntityType types)
        {
            foreach (IfcEntityType x in Enum.GetValues(typeof(IfcEntityType)))
            {
                // The zero member is skipped because HasFlag is true for zero on any value. Names
                // come out in Enum.GetValues order, which is ascending by value, so IfcDoor |
                // IfcWall yields each name once in that order.
                if (x != IfcEntityType.None && types.HasFlag(x))
                {
                    yield return x.ToString();
                }
            }
        }
    }
}
