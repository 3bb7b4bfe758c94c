/*
 * Constructions and the construction system that a family type carries. A construction is a
 * named stack of material layers, listed from outside to inside. A framed layer has studs of one
 * material between cavities filled with another.
 */
namespace ClimateStudio.Data.Constructions
{
    public abstract class CS3ConstructionBase
    {
        public string Name { get; set; }
    }

    public class CS3ConstructionSystem
    {
        /// <summary>Null until a construction is chosen.</summary>
        public CS3ConstructionBase Construction { get; set; }
    }

    public class CS3MaterialLayer
    {
        public string Material { get; set; }
        /// <summary>Metres.</summary>
        public double Thickness { get; set; }
        /// <summary>W/(m·K) of the material, or of the cavity fill in a framed layer.</summary>
        public double Conductivity { get; set; }
        public string FrameMaterial { get; set; }
        public double FrameConductivity { get; set; }
        /// <summary>The share of the layer's area taken by studs; 0 for an unframed layer.</summary>
        public double FrameFraction { get; set; }
    }
}
