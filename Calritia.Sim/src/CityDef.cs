/*
 * Plain records describing a city map: stations with a name, planar position, kind and optional
 * coordinates, named water paths given as a width and point list, and tunable rules, all gathered
 * by CityDef with an id, name, center and start list.
 */
namespace Calritia.Sim
{
    public sealed class StationDef
    {
        public readonly string Name;
        public readonly P2 Pos;
        public readonly Kind Kind;
        public readonly double Lat;
        public readonly double Lon;
        /// <summary>
        /// Latitude and longitude default to 0 when omitted.
        /// </summary>
        public StationDef(string name, float x, float y, Kind kind, double lat = 0, double lon = 0)
        {
            Name = name; Pos = new P2(x, y); Kind = kind; Lat = lat; Lon = lon;
        }
    }
    public sealed class WaterDef
    {
        public readonly string Name;
        public readonly float Width;
        public readonly P2[] Points;
        /// <summary>
        /// The params array is kept by reference, so a caller passing an existing array shares it
        /// with this def.
        /// </summary>
        public WaterDef(string name, float width, params P2[] points) { Name = name; Width = width; Points = points; }
    }
    public sealed class CityRules
    {
        public int Lines = 3;
        public int Trams = 3;
        public int Bridges = 2;
        public float Demand = 1f;
        public float Growth = 1f;
    }
    public sealed class CityDef
    {
        public string Id;
        public string Name;
        public P2 Center;
        public string[] Start;
        public StationDef[] Stations;
        public WaterDef[] Water;
        public CityRules Rules = new CityRules();
    }
}
