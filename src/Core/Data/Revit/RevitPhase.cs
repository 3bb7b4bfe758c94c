/*
 * A construction phase, as a BIM database lists them.
 */
namespace ClimateStudio.Core.Data.Revit
{
    public class RevitPhase
    {
    }
}
