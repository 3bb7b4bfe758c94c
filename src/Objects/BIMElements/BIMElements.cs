/*
 * The elements of a BIM database: solids made of faces, geometry elements that carry a solid and
 * its family type, the geometry layers they are grouped in, the categories, family types and
 * design option sets.
 */
using System.Collections.Generic;
using ClimateStudio.Data.Constructions;
using ClimateStudio.Objects.BIMElements.AbstractElements;
using ClimateStudio.Objects.Geometry;

namespace ClimateStudio.Objects.BIMElements
{
    /// <summary>The built-in categories. The values stay far below the IFC importer's pseudo-codes.</summary>
    public enum CS3PreBuiltCategories
    {
        Walls,
        ExternalWalls,
        Floors,
        Roofs,
        Ceilings,
        CurtainWallGlazing,
        CurtainWallFrame,
        Windows,
        DoorsExterior,
        Columns,
        GenericModel,
    }

    public class BIMFace
    {
        public CS3RenderMesh Mesh { get; }
        public int Material { get; set; }

        public BIMFace(CS3RenderMesh mesh)
        {
            Mesh = mesh;
        }
    }

    public class BIMSolid
    {
        public List<BIMFace> SolidFaces { get; } = new List<BIMFace>();
    }

    public class CS3GeometryElement
    {
        public BIMSolid Solid { get; }
        public string SourceElementUniqueID { get; set; }
        public CS3Vector3d Normal { get; set; }
        /// <summary>The id of the element's CS3FamilyType in its database; 0 until it is added.</summary>
        public int FamilyType { get; set; }

        public CS3GeometryElement(BIMSolid solid)
        {
            Solid = solid;
        }
    }

    /// <summary>Elements that share a category, family and type, added to a database together.</summary>
    public class GeometryLayer : CS3TypedElement
    {
        public string Material { get; set; }
        public List<CS3GeometryElement> Elements { get; set; }
        public Dictionary<int, CS3GeometryElement> BlockElements { get; set; }
    }

    public class CS3FamilyType : CS3TypedElement
    {
        public int Id { get; set; }
        public CS3ConstructionSystem ConstructionSystem { get; set; }
    }

    public class CS3DesignOptionSetElement
    {
    }
}
