/*
 * A room and the level that holds it. MatchSpaceUse picks the room's space use from a fixed list
 * by keywords, looking in the occupancy text first and then in the name.
 */
using System.Collections.Generic;

namespace ClimateStudio.Objects.BIMElements
{
    public class CS3Room
    {
        public const string GenericSpaceUse = "Generic";

        /// <summary>The space uses in the order they are tried, each with its lower-case keywords.</summary>
        private static readonly (string use, string[] keywords)[] SpaceUses =
        {
            ("Office", new[] { "office", "work", "meeting", "conference" }),
            ("Classroom", new[] { "class", "school", "lecture", "seminar" }),
            ("Residential", new[] { "living", "bed", "dwelling", "apartment", "residential", "kitchen" }),
            ("Retail", new[] { "retail", "shop", "sales" }),
            ("Circulation", new[] { "corridor", "circulation", "lobby", "hall", "stair", "entrance" }),
            ("Restroom", new[] { "toilet", "restroom", "wc", "bath", "shower" }),
            ("Storage", new[] { "storage", "plant", "mechanical", "technical" }),
        };

        public string Name { get; set; }
        public string Number { get; set; }
        public double Area { get; set; }
        public string UniqueID { get; set; }
        public string Occupancy { get; set; }
        public string SpaceUse { get; set; } = GenericSpaceUse;

        public CS3Room(string name, string number, double area, string uniqueId, string occupancy)
        {
            Name = name;
            Number = number;
            Area = area;
            UniqueID = uniqueId;
            Occupancy = occupancy;
        }

        /// <summary>
        /// Sets SpaceUse to the first use with a keyword in the occupancy text, else the first with
        /// one in the name, else the generic use.
        /// </summary>
        public void MatchSpaceUse()
        {
            foreach (string text in new[] { Occupancy, Name })
            {
                string t = (text ?? "").ToLowerInvariant();
                foreach (var (use, keywords) in SpaceUses)
                {
                    foreach (string k in keywords)
                    {
                        if (t.Contains(k))
                        {
                            SpaceUse = use;
                            return;
                        }
                    }
                }
            }
            SpaceUse = GenericSpaceUse;
        }
    }

    public class RoomLevel
    {
        public string Name { get; set; }
        public double Elevation { get; set; }
        public List<CS3Room> Rooms { get; set; } = new List<CS3Room>();
        public List<CS3GeometryElement> RoomSolids { get; set; } = new List<CS3GeometryElement>();
    }
}
