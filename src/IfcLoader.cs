/*
 * Runs a full import. It calls IfcConvert twice with the same filter, first for OBJ and then for
 * XML. It parses the OBJ into meshes keyed by group name and passes them to the XML parser along
 * with the filter. If the first conversion fails, the second is skipped. Both outputs are written
 * next to the IFC file and reuse its name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ClimateStudio.IFC
{
    public static class IfcLoader
    {
        /// <summary>
        /// Converts the IFC file to OBJ and XML outputs next to it, then parses both
        /// into element data. Returns null when either conversion fails.
        /// </summary>
        public static List<IfcElementData> Load(string ifcPath, IfcEntityType includeTypes, System.Text.StringBuilder log)
        {
            // The list is built once, so both conversions and the XML parser see the same type
            // names.
            var includeList = includeTypes.ToStringList().ToList();

            string objPath = System.IO.Path.ChangeExtension(ifcPath, ".obj");
            string xmlPath = System.IO.Path.ChangeExtension(ifcPath, ".xml");

            if (!IfcConvertRunner.GenerateOutput(ifcPath, objPath, "obj", includeList, log))
            {
                return null;
            }
            if (!IfcConvertRunner.GenerateOutput(ifcPath, xmlPath, "xml", includeList, log))
            {
                return null;
            }

            var meshMap = IfcObjParser.Parse(objPath);
            var elements = IfcXmlParser.Parse(xmlPath, meshMap, includeList);

            log.AppendLine(string.Format(
                "IFC import: {0} meshes, {1} elements from {2}.",
                meshMap.Count,
                elements.Count,
                Path.GetFileName(ifcPath)));

            return elements;
        }

        /// <summary>
        /// Helper to organize elements.
        /// </summary>
        public static Dictionary<string, List<IfcElementData>> GroupByCategory(List<IfcElementData> elements)
        {
            // Elements with a null Category go under "Uncategorized". Groups appear in order of
            // first appearance, and elements keep their input order within a group.
            return elements
                .GroupBy(e => e.Category ?? "Uncategorized")
                .ToDictionary(g => g.Key, g => g.ToList());
        }
    }
}
