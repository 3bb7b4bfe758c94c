/*
 * Holds one imported element. Mesh comes from the OBJ output and the other fields from the XML
 * metadata. Properties starts as an empty dictionary, so it is non-null unless it is reassigned.
 */
using System.Collections.Generic;
using ClimateStudio.Objects.Geometry;

namespace ClimateStudio.IFC
{
    public class IfcElementData
    {
        public CS3Mesh Mesh { get; set; }
        public string Name { get; set; }
        public string GlobalId { get; set; }
        public string IfcType { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        // Fields from XML
        public bool IsExternal { get; set; }
        public string Category { get; set; }
        public string Family { get; set; }
        public string Type { get; set; }
        public string ParentIfcType { get; set; }
        public string Material { get; set; }
        
        public int StepId { get; set; }

        public override string ToString()
        {
            // Null fields print as empty text. For example, Category "Wall", IsExternal true and
            // StepId 42 give "Wall:  -  [Ext:True] (ID: 42)".
            return $"{Category}: {Family} - {Type} [Ext:{IsExternal}] (ID: {StepId})";
        }
    }
}
