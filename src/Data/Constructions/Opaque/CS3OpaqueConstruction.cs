/*
 * Opaque constructions: the factories build the standard assemblies from their thicknesses and
 * framing dimensions in metres, and PopulateIndicators computes the thermal indicators.
 */
using System.Collections.Generic;

namespace ClimateStudio.Data.Constructions.Opaque
{
    /// <summary>
    /// Builds opaque constructions as ordered layer stacks and computes their thermal indicators.
    /// Each public factory passes a name and its layers to Build, using Layer for plain layers and
    /// Framed for a stud-and-cavity layer whose frame fraction comes from stud and cavity widths.
    /// The factories leave RValue and UValue at 0. They are filled only when PopulateIndicators is
    /// called, which sums resistances over Layers, so it must run again whenever the layers change.
    /// </summary>
    public class CS3OpaqueConstruction : CS3ConstructionBase
    {
        /// <summary>Inside plus outside surface resistance, m²·K/W.</summary>
        public const double SurfaceResistance = 0.17;

        /// <summary>
        /// Conductivities in W/(m·K) for the materials the factories use. Layer and Framed take
        /// these same values.
        /// </summary>
        private const double Concrete = 1.95, Brick = 0.72, Screed = 1.4, Plaster = 0.5;
        private const double MineralWool = 0.040, RigidInsulation = 0.035, Softwood = 0.13, Gypsum = 0.25;
        /// <summary>
        /// Fixed thicknesses in metres for sheathing or decking and gypsum board; no factory takes
        /// them as arguments.
        /// </summary>
        private const double SheathingThickness = 0.012, GypsumThickness = 0.0125;

        public List<CS3MaterialLayer> Layers { get; } = new List<CS3MaterialLayer>();
        /// <summary>Total thermal resistance, surfaces included, m²·K/W. Set by PopulateIndicators.</summary>
        public double RValue { get; private set; }
        /// <summary>Thermal transmittance, W/(m²·K). Set by PopulateIndicators.</summary>
        public double UValue { get; private set; }

        /// <summary>
        /// Computes UValue and RValue from the layers. Framed layers are combined by the
        /// parallel-path method: the heat flows through a stud path and a cavity path side by
        /// side, each path a series of resistances, weighted by the frame's share of the area.
        /// </summary>
        public void PopulateIndicators()
        {
            // Both paths start from the combined surface resistance. frameFraction stays 0 when no
            // layer is framed, so U then reduces to 1 / cavityPath.
            double cavityPath = SurfaceResistance, framePath = SurfaceResistance, frameFraction = 0;
            foreach (CS3MaterialLayer layer in Layers)
            {
                // The cavity path always takes the layer's own conductivity, which for a framed
                // layer is that of the fill.
                cavityPath += layer.Thickness / layer.Conductivity;
                if (layer.FrameFraction > 0)
                {
                    framePath += layer.Thickness / layer.FrameConductivity;
                    // Only the last framed layer's fraction is kept, and it weights the whole
                    // assembly.
                    frameFraction = layer.FrameFraction;
                }
                else
                {
                    // An unframed layer adds the same resistance to both paths, since heat crosses
                    // it alike behind stud and cavity.
                    framePath += layer.Thickness / layer.Conductivity;
                }
            }
            // The conductances of the two paths add in proportion to their areas. Example:
            // ConcreteSlab(0.2) gives cavityPath 0.17 + 0.2 / 1.95 ≈ 0.273 and frameFraction 0, so
            // U ≈ 3.67 and R ≈ 0.273.
            UValue = frameFraction / framePath + (1 - frameFraction) / cavityPath;
            // R is the reciprocal of the area-weighted U, not the weighted mean of the two path
            // resistances.
            RValue = 1 / UValue;
        }

        public static CS3OpaqueConstruction TimberFrameWallExteriorInsulation(double studDepth, double studWidth, double cavityWidth, double insulationThickness)
        {
            return Build("Timber frame wall with exterior insulation",
                Layer("Rigid insulation", insulationThickness, RigidInsulation),
                Layer("Plywood sheathing", SheathingThickness, Softwood),
                Framed(studDepth, studWidth, cavityWidth),
                Layer("Gypsum board", GypsumThickness, Gypsum));
        }

        public static CS3OpaqueConstruction TimberFramePartition(double studDepth, double studWidth, double cavityWidth)
        {
            return Build("Timber frame partition",
                Layer("Gypsum board", GypsumThickness, Gypsum),
                Framed(studDepth, studWidth, cavityWidth),
                Layer("Gypsum board", GypsumThickness, Gypsum));
        }

        public static CS3OpaqueConstruction MasonryExteriorInsulationSystem(double masonryThickness, double insulationThickness)
        {
            return Build("Masonry wall with exterior insulation",
                Layer("Rigid insulation", insulationThickness, RigidInsulation),
                Layer("Brick masonry", masonryThickness, Brick),
                Layer("Plaster", 0.013, Plaster));
        }

        public static CS3OpaqueConstruction TimberFrameRoofExteriorInsulation(double rafterDepth, double rafterWidth, double cavityWidth, double insulationThickness)
        {
            return Build("Timber frame roof with exterior insulation",
                Layer("Rigid insulation", insulationThickness, RigidInsulation),
                Layer("Plywood decking", SheathingThickness, Softwood),
                Framed(rafterDepth, rafterWidth, cavityWidth),
                Layer("Gypsum board", GypsumThickness, Gypsum));
        }

        public static CS3OpaqueConstruction ConcreteRoof(double concreteThickness, double insulationThickness)
        {
            return Build("Concrete roof",
                Layer("Rigid insulation", insulationThickness, RigidInsulation),
                Layer("Concrete", concreteThickness, Concrete));
        }

        public static CS3OpaqueConstruction ConcreteSlabFloor(double slabThickness)
        {
            return Build("Concrete slab floor",
                Layer("Concrete", slabThickness, Concrete),
                Layer("Screed", 0.05, Screed));
        }

        public static CS3OpaqueConstruction ConcreteSlab(double slabThickness)
        {
            return Build("Concrete slab", Layer("Concrete", slabThickness, Concrete));
        }

        private static CS3OpaqueConstruction Build(string name, params CS3MaterialLayer[] layers)
        {
            var construction = new CS3OpaqueConstruction { Name = name };
            // The layers are kept in the order the factory passes them. Every factory here passes
            // the outside layer first.
            construction.Layers.AddRange(layers);
            return construction;
        }

        private static CS3MaterialLayer Layer(string material, double thickness, double conductivity)
        {
            return new CS3MaterialLayer { Material = material, Thickness = thickness, Conductivity = conductivity };
        }

        /// <summary>Mineral wool between softwood studs of the given width, one cavity width apart.</summary>
        private static CS3MaterialLayer Framed(double depth, double studWidth, double cavityWidth)
        {
            return new CS3MaterialLayer
            {
                Material = "Mineral wool",
                Thickness = depth,
                Conductivity = MineralWool,
                FrameMaterial = "Softwood stud",
                FrameConductivity = Softwood,
                FrameFraction = studWidth / (studWidth + cavityWidth),
            };
        }
    }
}
