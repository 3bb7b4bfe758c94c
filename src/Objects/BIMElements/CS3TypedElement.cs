/*
 * What a geometry layer and a family type share: the category, family and type triple that
 * names them, and the key built from it.
 */
namespace ClimateStudio.Objects.BIMElements.AbstractElements
{
    public abstract class CS3TypedElement
    {
        public CS3PreBuiltCategories Category { get; set; }
        public string Family { get; set; }
        public string Type { get; set; }

        /// <summary>One key for each distinct (category, family, type) triple.</summary>
        public static string Key(CS3PreBuiltCategories category, string family, string type)
        {
            // The parts are length-prefixed, so no family or type text can make two triples meet.
            return (int)category + "|" + (family ?? "").Length + ":" + family + "|" + type;
        }
    }
}
