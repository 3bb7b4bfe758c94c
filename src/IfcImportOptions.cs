namespace ClimateStudio.IFC
{
    /// <summary>
    /// User-controllable import toggles.
    /// </summary>
    public class IfcImportOptions
    {
        /// <summary>
        /// Entity-type filter passed through to <see cref="IfcLoader.Load"/>.
        /// Defaults to <see cref="IfcEntityTypeExtensions.Presets.EnergyModel"/>.
        /// </summary>
        public IfcEntityType IncludeTypes = IfcEntityTypeExtensions.Presets.EnergyModel;

        /// <summary>
        /// Metres per source unit. 1 = metres (no conversion), 0.001 = millimetres, etc.
        /// </summary>
        public double UnitScale = 1.0;

        /// <summary>
        /// Vertical distance within which nearby storeys are merged onto one
        /// grouped level.
        /// </summary>
        public double LevelGroupingTolerance = 0.5;
    }
}
