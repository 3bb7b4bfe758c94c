/*
 * A BIM database: levels of rooms, geometry layers, and a family type for each layer. SetDB adds
 * to what the database already holds, so it can be called once for a batch of layers and again
 * for each further layer.
 */
using System.Collections.Generic;
using System.Linq;
using ClimateStudio.Core.Data.Revit;
using ClimateStudio.Data.Constructions;

namespace ClimateStudio.Objects.BIMElements
{
    public class CS3BIMDB
    {
        public List<CS3DesignOptionSetElement> DesignOptions { get; } = new List<CS3DesignOptionSetElement>();
        public List<RevitPhase> Phases { get; } = new List<RevitPhase>();
        public List<RoomLevel> Levels { get; } = new List<RoomLevel>();
        public List<GeometryLayer> Layers { get; } = new List<GeometryLayer>();
        public List<CS3FamilyType> FamilyTypes { get; } = new List<CS3FamilyType>();

        /// <summary>
        /// Adds the lists to the database. Each layer gets a new family type, with a placeholder
        /// construction system, whose id is set on every element of the layer.
        /// </summary>
        public void SetDB(List<CS3DesignOptionSetElement> designOptions, List<RevitPhase> phases, List<RoomLevel> levels, List<GeometryLayer> layers)
        {
            DesignOptions.AddRange(designOptions);
            Phases.AddRange(phases);
            Levels.AddRange(levels);
            foreach (GeometryLayer layer in layers)
            {
                // Ids start at 1, so an element's FamilyType of 0 never names a family type.
                var familyType = new CS3FamilyType
                {
                    Id = FamilyTypes.Count + 1,
                    Category = layer.Category,
                    Family = layer.Family,
                    Type = layer.Type,
                    ConstructionSystem = new CS3ConstructionSystem(),
                };
                FamilyTypes.Add(familyType);
                foreach (CS3GeometryElement element in layer.Elements) element.FamilyType = familyType.Id;
                Layers.Add(layer);
            }
        }

        /// <summary>The family type with this id, or null.</summary>
        public CS3FamilyType GetFamilyType(int id)
        {
            return FamilyTypes.FirstOrDefault(f => f.Id == id);
        }
    }
}
