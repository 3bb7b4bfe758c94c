/*
 * Reads IfcConvert's XML output into one IfcElementData row for each element of the spatial
 * tree under <decomposition> whose entity name is in the include list. An element's links point
 * by id at property sets, quantity sets, its type and its materials, which are listed once in the
 * sections before the tree. Meshes come from the OBJ output, keyed by GlobalId. A missing file
 * gives an empty list.
 */
using ClimateStudio.Objects.Geometry;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ClimateStudio.IFC
{
    public static class IfcXmlParser
    {
        private static readonly XNamespace XLink = "http://www.w3.org/1999/xlink";

        public static List<IfcElementData> Parse(string xmlPath, Dictionary<string, CS3Mesh> meshMap, List<string> includeList)
        {
            var rows = new List<IfcElementData>();
            if (!File.Exists(xmlPath))
            {
                return rows;
            }

            XElement root = XDocument.Load(xmlPath).Root;
            // Every property set, quantity set, type and material by its id.
            var byId = new Dictionary<string, XElement>();
            foreach (string section in new[] { "properties", "quantities", "types", "materials" })
            {
                foreach (XElement item in root.Elements(section).Elements())
                {
                    byId[(string)item.Attribute("id") ?? ""] = item;
                }
            }

            XElement tree = root.Element("decomposition");
            if (tree == null)
            {
                return rows;
            }

            foreach (XElement e in tree.Descendants().Where(x => x.Name.LocalName != "link" && includeList.Contains(x.Name.LocalName)))
            {
                var row = new IfcElementData
                {
                    IfcType = e.Name.LocalName,
                    Name = (string)e.Attribute("Name"),
                    GlobalId = (string)e.Attribute("GlobalId"),
                    Family = (string)e.Attribute("ObjectType"),
                    ParentIfcType = e.Parent == tree ? null : e.Parent.Name.LocalName,
                    Category = CategoryOf(e),
                };
                if (int.TryParse((string)e.Attribute("id"), out int stepId)) row.StepId = stepId;
                if (row.GlobalId != null && meshMap.TryGetValue(row.GlobalId, out CS3Mesh mesh)) row.Mesh = mesh;

                foreach (XAttribute a in e.Attributes().Where(a => !a.IsNamespaceDeclaration))
                {
                    row.Properties[a.Name.LocalName] = a.Value;
                }

                foreach (XElement link in e.Elements("link"))
                {
                    string href = ((string)link.Attribute(XLink + "href") ?? "").TrimStart('#');
                    if (!byId.TryGetValue(href, out XElement target)) continue;
                    string section = target.Parent.Name.LocalName;
                    if (section == "types")
                    {
                        row.Type = (string)target.Attribute("Name");
                    }
                    else if (section == "materials")
                    {
                        // Materials are linked in layer order; the first one names the element's.
                        if (row.Material == null) row.Material = (string)target.Attribute("Name");
                    }
                    else
                    {
                        // A property keeps its NominalValue; a quantity its AreaValue, LengthValue and so on.
                        foreach (XElement p in target.Elements())
                        {
                            XAttribute value = p.Attributes().FirstOrDefault(a => a.Name.LocalName.EndsWith("Value"));
                            string name = (string)p.Attribute("Name");
                            if (name != null && value != null) row.Properties[name] = value.Value;
                        }
                    }
                }

                row.IsExternal = row.Properties.TryGetValue("IsExternal", out string external)
                    && bool.TryParse(external, out bool isExternal) && isExternal;
                rows.Add(row);
            }

            return rows;
        }

        /// <summary>
        /// The category in IfcToBimDb.TryMapCategory's vocabulary, or null for entities it does
        /// not model. Members and parts take theirs from the element they belong to.
        /// </summary>
        private static string CategoryOf(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "IfcWall":
                case "IfcWallStandardCase":
                    return "Walls";
                case "IfcSlab":
                    return "Floors/Slabs";
                case "IfcRoof":
                    return "Roofs";
                case "IfcCovering":
                    return "Ceilings";
                case "IfcWindow":
                case "IfcDoor":
                    return "Windows & Doors";
                case "IfcColumn":
                    return "Columns";
                case "IfcBeam":
                    return "Beams";
                case "IfcBuildingElementProxy":
                    return "GenericModel";
                case "IfcCurtainWall":
                case "IfcPlate":
                    return "CurtainWallGlazing";
                case "IfcMember":
                    string parent = e.Parent?.Name.LocalName;
                    if (parent == "IfcCurtainWall") return "CurtainWallFrame";
                    if (parent == "IfcWall" || parent == "IfcWallStandardCase") return "Walls";
                    return "Columns";
                case "IfcBuildingElementPart":
                    return e.Parent == null ? null : CategoryOf(e.Parent);
                default:
                    return null;
            }
        }
    }
}
