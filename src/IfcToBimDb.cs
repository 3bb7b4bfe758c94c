/*
 * Turns a list of IFC element rows into a ClimateStudio BIM document. Convert loads the rows with
 * IfcLoader and hands them to BuildFromElements, which scales meshes in place, builds room levels
 * from IfcSpace rows and merges every other mapped element into geometry layers keyed by category,
 * family and type. Opaque layers go into the database in one SetDB call and fenestration layers in
 * one call each; opaque constructions are then replaced using keywords found in material names.
 * FilterCategory, EntityTypesFor and TryMapCategory share one category vocabulary, with two
 * pseudo-codes for spaces and for unmapped elements. Every step appends its outcome to the
 * caller's log.
 */
using System.Text.RegularExpressions;
using ClimateStudio.Core.Data.Revit;
using ClimateStudio.Data.Constructions;
using ClimateStudio.Data.Constructions.Opaque;
using ClimateStudio.Docs;
using ClimateStudio.Objects.BIMElements;
using ClimateStudio.Objects.BIMElements.AbstractElements;
using ClimateStudio.Objects.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ClimateStudio.IFC
{
    /// <summary>
    /// Translates an IFC into Climate Studio's own BIM database.
    ///
    ///   IFC  --[IfcLoader.Load]-->  List&lt;IfcElementData&gt;
    ///   List&lt;IfcElementData&gt;  --[BuildFromElements]-->  CS3BIMDB
    ///
    /// <see cref="BuildFromElements"/> only consumes the intermediate
    /// <see cref="IfcElementData"/> rows: it has no parsing and no file IO.
    /// </summary>
    public static class IfcToBimDb
    {
        /// <summary>Pseudo-category used solely to select spaces.</summary>
        private const CS3PreBuiltCategories SpaceFilterCategory = (CS3PreBuiltCategories)900000;
        /// <summary>Pseudo-category returned for anything the converter does not map.</summary>
        private const CS3PreBuiltCategories NoFilterCategory = (CS3PreBuiltCategories)999999;

        /// <summary>Imports an IFC file. Returns the BIM DB document and sets <paramref name="db"/>.</summary>
        public static CSBIMDoc Convert(string ifcPath, IfcImportOptions options, out CS3BIMDB db, StringBuilder log)
        {
            // A null options argument is replaced by defaults, so later reads such as IncludeTypes
            // need no null checks.
            options = options ?? new IfcImportOptions();
            // The out parameter must be assigned on every path, and this covers the early return
            // below.
            db = null;
            List<IfcElementData> data = IfcLoader.Load(ifcPath, options.IncludeTypes, log);
            // A null row list ends the import with a null document and a null db.
            if (data == null) return null;

            return BuildFromElements(data, options, out db, log);
        }

        /// <summary>
        /// Builds Climate Studio's BIM database from already-collected element data.
        ///
        /// Mutates <paramref name="elements"/> (its meshes are scaled in place when
        /// <see cref="IfcImportOptions.UnitScale"/> is not 1) - copy first if the caller intends
        /// to keep the rows in their source units.
        /// </summary>
        public static CSBIMDoc BuildFromElements(List<IfcElementData> elements, IfcImportOptions options, out CS3BIMDB db, StringBuilder log)
        {
            // BuildFromElements is public and can be called without Convert, so the null check on
            // options is repeated here.
            options = options ?? new IfcImportOptions();

            CSBIMDoc doc = CSBIMDoc.New();
            // The db is added to doc.bimDBs only near the end, after every layer has been added
            // and refined.
            db = doc.NextDB();

            // Scaling must run before rooms and layers are built, because level grouping reads
            // bounding-box Z values from these meshes. The 1e-9 tolerance skips the pass when the
            // scale is 1 or differs from it only by rounding noise. With a scale of 0.001, a
            // coordinate of 3000 becomes 3.
            if (Math.Abs(options.UnitScale - 1.0) > 1e-9) ScaleMeshes(elements, options.UnitScale);

            // Rooms come only from IfcSpace rows and layers only from the other rows, so no
            // element is counted twice.
            List<RoomLevel> levels = BuildRoomLevels(elements, options, log);
            Dictionary<string, GeometryLayer> allLayers = BuildGeometryLayers(elements, log);

            // Each layer lands in exactly one of these two lists, because the two filters are
            // negations of each other.
            List<GeometryLayer> opaque = allLayers.Values.Where(l => !IsFenestration(l.Category)).ToList();
            List<GeometryLayer> glazing = allLayers.Values.Where(l => IsFenestration(l.Category)).ToList();

            // Opaque layers are added as one batch.
            db.SetDB(new List<CS3DesignOptionSetElement>(), new List<RevitPhase>(), levels, opaque);

            // Fenestration is added one layer at a time, so a layer that fails is
            // skipped rather than taking the rest of the model down with it.
            int glazingImported = 0;
            foreach (GeometryLayer layer in glazing)
            {
                try
                {
                    db.SetDB(new List<CS3DesignOptionSetElement>(), new List<RevitPhase>(), new List<RoomLevel>(), new List<GeometryLayer> { layer });
                    // Only layers whose SetDB call returned normally are counted. The summary
                    // reports this count against glazing.Count.
                    glazingImported++;
                }
                catch (Exception ex)
                {
                    // Every exception type is caught here, and the layer's category, family and
                    // type are logged so the skipped layer can be identified.
                    log.AppendLine(string.Format("IFCto CSBIM: skipped fenestration layer {0}/{1}/{2} (glazing library unavailable: {3}).",
                        layer.Category, layer.Family, layer.Type, ex.Message));
                }
            }
            // Upgrade each opaque layer's placeholder construction to one resolved from the
            // element's IFC material. Done after the layers are added, since it needs the
            // family type to exist.
            int refined = 0;
            foreach (GeometryLayer layer in opaque)
            {
                try
                {
                    // Only a true result counts. False means the layer kept its default
                    // construction.
                    if (RefineConstructionFromMaterial(db, layer)) refined++;
                }
                catch (Exception ex)
                {
                    log.AppendLine(string.Format("IFCto CSBIM: could not refine construction for {0}/{1}/{2} ({3}); kept default.",
                        layer.Category, layer.Family, layer.Type, ex.Message));
                }
            }
            // This line is written only when at least one construction changed.
            if (refined > 0) log.AppendLine(string.Format("IFCto CSBIM: refined {0} construction(s) from IFC material names.", refined));
            doc.bimDBs.Add(db);

            // Rooms are counted across all levels. With no IfcSpace rows, the list of levels is
            // empty and the count is 0.
            int roomCount = levels.Sum(l => l.Rooms.Count);
            log.AppendLine(string.Format("IFCto CSBIM: {0} room(s) across {1} level(s), {2} opaque + {3}/{4} fenestration geometry layer(s).",
                roomCount, levels.Count, opaque.Count, glazingImported, glazing.Count));
            // A model with no rooms still returns a full document holding its geometry layers.
            if (roomCount == 0) log.AppendLine("IFCto CSBIM: no IfcSpace geometry found — built a geometry-only BIM DB (fragment/partial model). This is not an error.");

            return doc;
        }

        // ---------------- rooms / levels (from IfcSpace) ----------------

        private static List<RoomLevel> BuildRoomLevels(List<IfcElementData> elements, IfcImportOptions options, StringBuilder log)
        {
            // Each room keeps the lowest Z of its mesh, which is used below to decide its level.
            var rooms = new List<(CS3Room room, CS3GeometryElement geom, double minZ)>();
            foreach (IfcElementData e in elements)
            {
                // Spaces without a mesh are skipped without a log entry. Only a mesh that fails to
                // become a solid is logged.
                if (e.IfcType != "IfcSpace" || e.Mesh == null) continue;

                CS3GeometryElement geom = BimMeshFactory.ToGeometryElement(e.Mesh, e.GlobalId ?? "");
                if (geom == null) { log.AppendLine("IFC space " + e.Name + " produced no solid; skipped."); continue; }

                string name = string.IsNullOrWhiteSpace(e.Name) ? "Space" : e.Name;
                double area = TryReadArea(e);
                string occupancy = TryReadOccupancy(e);

                // A space without a GlobalId gets a new random GUID, so its id differs on every
                // import.
                var room = new CS3Room(name, name, area, e.GlobalId ?? Guid.NewGuid().ToString(), occupancy);
                room.MatchSpaceUse();

                // The bounding box is read from the mesh after any unit scaling, so minZ is in the
                // scaled units.
                var bb = e.Mesh.GetBoundingBox();
                rooms.Add((room, geom, bb.Min.Z));
            }

            var levels = new List<RoomLevel>();
            // Rooms are put in buckets by rounding minZ divided by the tolerance. With a tolerance
            // of 0.5, Z values of 3.0 and 3.2 give 6.0 and 6.4, both rounding to 6, so they share
            // a level. A Z of 3.3 gives 6.6, rounds to 7, and starts a new level. Math.Round
            // rounds halves to even by default, so 6.5 goes to 6.
            foreach (IGrouping<double, (CS3Room room, CS3GeometryElement geom, double minZ)> group in rooms.GroupBy(r => Math.Round(r.minZ / options.LevelGroupingTolerance)))
            {
                // The elevation is the mean of the grouped minZ values, so 3.0 and 3.2 give 3.1
                // and the name "Level 3.1m". The invariant culture keeps a decimal point in every
                // locale.
                double elevation = group.Average(r => r.minZ);
                levels.Add(new RoomLevel
                {
                    Name = "Level " + elevation.ToString("0.0", CultureInfo.InvariantCulture) + "m",
                    Elevation = elevation,
                    Rooms = group.Select(r => r.room).ToList(),
                    RoomSolids = group.Select(r => r.geom).ToList(),
                });
            }

            // GroupBy keeps the order in which each bucket first appears in elements, so levels
            // are not sorted by elevation.
            return levels;
        }

        // ---------------- geometry layers (everything that isn't a space) ----------------

        private static Dictionary<string, GeometryLayer> BuildGeometryLayers(List<IfcElementData> elements, StringBuilder log)
        {
            var layers = new Dictionary<string, GeometryLayer>();
            foreach (IfcElementData e in elements)
            {
                if (e.IfcType == "IfcSpace" || e.Mesh == null) continue; // spaces are consumed by BuildRoomLevels

                // Elements whose category is not mapped are dropped here without a log entry.
                if (!TryMapCategory(e, out CS3PreBuiltCategories category)) continue;

                CS3GeometryElement geom = BimMeshFactory.ToGeometryElement(e.Mesh, e.GlobalId ?? "");
                // An element whose mesh gives no solid is also skipped without logging.
                if (geom == null) continue;

                string family = string.IsNullOrWhiteSpace(e.Family) ? "General" : e.Family;
                // A blank type falls back to the IFC entity name, such as "IfcWall", so untyped
                // elements of one entity share a layer.
                string type = string.IsNullOrWhiteSpace(e.Type) ? (e.IfcType ?? "Unknown") : e.Type;
                // Elements with the same category, family and type merge into one layer.
                string key = GeometryLayer.Key(category, family, type);

                if (!layers.TryGetValue(key, out GeometryLayer layer))
                {
                    // A new layer takes its Material from the first element with this key.
                    // BlockElements starts empty and is not filled here.
                    layer = new GeometryLayer { Category = category, Family = family, Type = type, Material = e.Material, Elements = new List<CS3GeometryElement>(), BlockElements = new Dictionary<int, CS3GeometryElement>() };
                    layers[key] = layer;
                }
                // If the first element had no material, the next element with a non-blank material
                // supplies it. After that, the first non-blank value is kept.
                if (string.IsNullOrWhiteSpace(layer.Material) && !string.IsNullOrWhiteSpace(e.Material)) layer.Material = e.Material;
                layer.Elements.Add(geom);
            }

            return layers;
        }

        /// <summary>True for the categories that the converter treats as fenestration and therefore batches separately.</summary>
        private static bool IsFenestration(CS3PreBuiltCategories c)
        {
            return c == CS3PreBuiltCategories.Windows || c == CS3PreBuiltCategories.DoorsExterior || c == CS3PreBuiltCategories.CurtainWallGlazing || c == CS3PreBuiltCategories.CurtainWallFrame;
        }

        /// <summary>
        /// Maps an element to a Climate Studio category for filtering: spaces get a
        /// dedicated pseudo-category, unmapped elements get another.
        /// </summary>
        public static CS3PreBuiltCategories FilterCategory(IfcElementData e)
        {
            // A space is consumed as a Room in BuildRoomLevels rather than turned into a
            // GeometryLayer, so it gets a dedicated code of its own.
            if (e.IfcType == "IfcSpace") return SpaceFilterCategory;
            // An unmapped element gets NoFilterCategory, the same value that TryMapCategory writes
            // on failure.
            return TryMapCategory(e, out CS3PreBuiltCategories category) ? category : NoFilterCategory;
        }

        /// <summary>The IFC entity types that can hold the selected Climate Studio categories.</summary>
        public static IfcEntityType EntityTypesFor(ICollection<CS3PreBuiltCategories> selected)
        {
            // Storeys are always included, whatever the selection.
            IfcEntityType types = IfcEntityType.IfcBuildingStorey;
            // IfcSpace is only loaded when the caller's selection includes the pseudo-code that
            // FilterCategory gives spaces.
            if (selected.Contains(SpaceFilterCategory)) types |= IfcEntityType.IfcSpace;
            // Flags are combined with OR, so several categories can request IfcBuildingElementPart
            // or IfcMember without harm.
            if (selected.Contains(CS3PreBuiltCategories.Walls) || selected.Contains(CS3PreBuiltCategories.ExternalWalls))
                types |= IfcEntityType.IfcWall | IfcEntityType.IfcWallStandardCase | IfcEntityType.IfcMember | IfcEntityType.IfcBuildingElementPart;
            if (selected.Contains(CS3PreBuiltCategories.Roofs)) types |= IfcEntityType.IfcRoof | IfcEntityType.IfcBuildingElementPart;
            if (selected.Contains(CS3PreBuiltCategories.Floors)) types |= IfcEntityType.IfcSlab | IfcEntityType.IfcBuildingElementPart;
            if (selected.Contains(CS3PreBuiltCategories.Ceilings)) types |= IfcEntityType.IfcCovering;
            if (selected.Contains(CS3PreBuiltCategories.CurtainWallGlazing) || selected.Contains(CS3PreBuiltCategories.CurtainWallFrame))
                types |= IfcEntityType.IfcCurtainWall | IfcEntityType.IfcMember | IfcEntityType.IfcPlate | IfcEntityType.IfcBuildingElementPart;
            if (selected.Contains(CS3PreBuiltCategories.Windows)) types |= IfcEntityType.IfcWindow;
            if (selected.Contains(CS3PreBuiltCategories.DoorsExterior)) types |= IfcEntityType.IfcDoor;
            if (selected.Contains(CS3PreBuiltCategories.Columns)) types |= IfcEntityType.IfcColumn | IfcEntityType.IfcMember;
            // GenericModel also asks for IfcBeam, because TryMapCategory maps "Beams" to
            // GenericModel.
            if (selected.Contains(CS3PreBuiltCategories.GenericModel)) types |= IfcEntityType.IfcBeam | IfcEntityType.IfcBuildingElementProxy;

            return types;
        }

        /// <summary>
        /// Classifies an IFC element into the converter's fixed category vocabulary:
        /// walls, roofs, floors, ceilings, curtain wall glazing/frame, windows, doors,
        /// columns, beams, and a generic-model catch-all. Returns false for elements
        /// the converter doesn't model.
        /// </summary>
        public static bool TryMapCategory(IfcElementData e, out CS3PreBuiltCategories category)
        {
            // The switch compares strings exactly and is case-sensitive, so "walls" would fall to
            // the default.
            switch (e.Category)
            {
                case "Walls":
                    // IsExternal splits walls into two categories, which later pick different
                    // constructions in ResolveConstruction.
                    category = e.IsExternal ? CS3PreBuiltCategories.ExternalWalls : CS3PreBuiltCategories.Walls;
                    return true;
                case "Floors/Slabs":
                    category = CS3PreBuiltCategories.Floors;
                    return true;
                case "Roofs":
                    category = CS3PreBuiltCategories.Roofs;
                    return true;
                case "Ceilings":
                    category = CS3PreBuiltCategories.Ceilings;
                    return true;
                case "CurtainWallGlazing":
                    category = CS3PreBuiltCategories.CurtainWallGlazing;
                    return true;
                case "CurtainWallFrame":
                    category = CS3PreBuiltCategories.CurtainWallFrame;
                    return true;
                case "Windows & Doors":
                    // Only the IfcDoor entity becomes DoorsExterior. Every other entity in this
                    // group becomes Windows.
                    category = e.IfcType == "IfcDoor" ? CS3PreBuiltCategories.DoorsExterior : CS3PreBuiltCategories.Windows;
                    return true;
                case "Columns":
                    category = CS3PreBuiltCategories.Columns;
                    return true;
                case "Beams":
                case "GenericModel":
                    category = CS3PreBuiltCategories.GenericModel;
                    return true;
                default:
                    // The out value must be set even on failure. The false return is what tells
                    // callers to drop the element.
                    category = NoFilterCategory;
                    return false;
            }
        }

        // ------------- space properties -------------

        private static double TryReadArea(IfcElementData e)
        {
            // Keys are tried in priority order, and the first one that parses wins. If
            // GrossFloorArea holds text with no digits, NetFloorArea is tried next.
            string[] keys = { "GrossFloorArea", "NetFloorArea", "Area", "GrossPlannedArea", "NetPlannedArea" };
            foreach (string key in keys)
            {
                if (e.Properties.TryGetValue(key, out string raw) && TryParseMeasure(raw, out double m)) return m;
            }

            // A space with no readable area gets an area of 0.
            return 0;
        }

        private static string TryReadOccupancy(IfcElementData e)
        {
            string[] keys = { "OccupancyType", "Category", "Reference", "LongName" };
            foreach (string key in keys)
            {
                // The first non-blank value is trimmed and returned, so "  Office " becomes
                // "Office".
                if (e.Properties.TryGetValue(key, out string raw) && !string.IsNullOrWhiteSpace(raw)) return raw.Trim();
            }

            return "";
        }

        /// <summary>
        /// Measures normally arrive as plain numbers, but some models wrap them,
        /// eg. "92.9 m2" or "IFCAREAMEASURE(92.9)". When a plain parse fails, the first
        /// number in the text is parsed instead.
        /// </summary>
        private static bool TryParseMeasure(string raw, out double value)
        {
            // NumberStyles.Any with the invariant culture accepts exponents and thousands
            // separators, so "1,234" parses as 1234. A null raw string fails here and then skips
            // the regex.
            if (double.TryParse(raw, NumberStyles.Any, CultureInfo.InvariantCulture, out value)) return true;

            if (!string.IsNullOrEmpty(raw))
            {
                // The regex takes the first signed decimal number. "92.9 m2" gives 92.9, and
                // "IFCAREAMEASURE(92.9)" also gives 92.9.
                Match m = Regex.Match(raw, @"-?\d+(\.\d+)?");
                if (m.Success && double.TryParse(m.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out value)) return true;
            }

            // On failure the value is always 0, matching what callers use as "no area".
            value = 0;
            return false;
        }

        /// <summary>
        /// Replaces the construction of the layer's family type with one matching the
        /// layer's IFC material name. Returns false when nothing was changed.
        /// </summary>
        private static bool RefineConstructionFromMaterial(CS3BIMDB db, GeometryLayer layer)
        {
            // Layers without a material name, or without elements, keep their placeholder
            // construction.
            if (string.IsNullOrWhiteSpace(layer.Material) || layer.Elements.Count == 0) return false;

            CS3ConstructionBase construction = ResolveConstruction(layer.Category, layer.Material);
            if (construction == null) return false; // unrecognised or non-opaque: keep the default

            // The first element of the layer is enough to find the shared family type.
            int familyTypeId = layer.Elements[0].FamilyType;
            CS3FamilyType familyType = db.GetFamilyType(familyTypeId);
            // If the database has no family type with this id, the layer is left unchanged.
            if (familyType == null) return false;

            // Indicators are filled in before the construction is attached, and only for opaque
            // constructions.
            if (construction is CS3OpaqueConstruction opaque) opaque.PopulateIndicators();
            // The whole construction system is replaced, not just one field of it.
            familyType.ConstructionSystem = new CS3ConstructionSystem { Construction = construction };
            return true;
        }

        /// <summary>
        /// Maps a category plus its IFC material name to one of the
        /// ClimateStudio.Data.Constructions.Opaque factories. Fenestration categories are
        /// never matched. Returns null when there is nothing to change.
        /// </summary>
        private static CS3ConstructionBase ResolveConstruction(CS3PreBuiltCategories category, string material)
        {
            // The name is lowercased with the invariant culture, so "Brick" and "BRICK" both match
            // "brick".
            string m = material.ToLowerInvariant();
            // The three flags can all be true at once. "concrete block", for example, sets both
            // isConcrete and isMasonry.
            bool isConcrete = m.Contains("concrete") || m.Contains("cast-in") || m.Contains("cast in");
            bool isMasonry = m.Contains("brick") || m.Contains("masonry") || m.Contains("block") || m.Contains("stone");
            // "stud" counts as timber unless the name says steel or metal, so "steel stud" is not
            // given a timber-frame construction.
            bool isTimber = m.Contains("timber") || m.Contains("wood") || m.Contains("lumber") || (m.Contains("stud") && !m.Contains("steel") && !m.Contains("metal"));

            // Timber is checked first, so "timber on concrete" on an external wall or roof
            // resolves to a timber construction.
            switch (category)
            {
                case CS3PreBuiltCategories.ExternalWalls:
                    if (isTimber) return CS3OpaqueConstruction.TimberFrameWallExteriorInsulation(0.0889, 0.0380, 0.370, 0.0635);
                    if (isMasonry || isConcrete) return CS3OpaqueConstruction.MasonryExteriorInsulationSystem(0.200, 0.25);
                    break;

                case CS3PreBuiltCategories.Walls:
                    if (isTimber) return CS3OpaqueConstruction.TimberFramePartition(0.0889, 0.0380, 0.370);
                    // Internal walls only change for timber. Masonry and concrete partitions keep
                    // their default.
                    break;

                case CS3PreBuiltCategories.Roofs:
                    if (isTimber) return CS3OpaqueConstruction.TimberFrameRoofExteriorInsulation(0.0889, 0.0380, 0.370, 0.0635);
                    if (isConcrete || isMasonry) return CS3OpaqueConstruction.ConcreteRoof(0.25, 0.0635);
                    break;

                case CS3PreBuiltCategories.Floors:
                    // Floors only change for concrete or masonry. Timber floors keep their
                    // default.
                    if (isConcrete || isMasonry) return CS3OpaqueConstruction.ConcreteSlabFloor(0.25);
                    break;

                case CS3PreBuiltCategories.Ceilings:
                    if (isConcrete || isMasonry) return CS3OpaqueConstruction.ConcreteSlab(0.25);
                    break;
            }

            // Categories not listed above get null, which means no change. These include
            // fenestration, columns and generic models.
            return null;
        }

        // ---------------- mesh scaling (IFC unit coercion) ----------------

        private static void ScaleMeshes(List<IfcElementData> elements, double scale)
        {
            // One matrix scales about the origin, so positions scale as well as sizes. With a
            // scale of 0.001, a floor at Z 3000 moves to Z 3.
            var m = CS3TransformMatrix.Scale(CS3Point3d.Origin, scale);
            // Rows without a mesh are skipped. Each mesh is changed in place, so the caller's rows
            // change too.
            foreach (IfcElementData e in elements) e.Mesh?.Transform(m, false);
        }
    }
}
