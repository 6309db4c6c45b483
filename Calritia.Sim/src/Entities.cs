/*
 * Mutable runtime state for the simulation: stations queue waiting passengers, lines keep an
 * ordered stop list plus the trams running it, trams carry riders, and SimEvent bundles an event
 * type with a station and kind. Station and tram limits come from GameSim constants and vary with
 * Hub and carriage count.
 */
using System.Collections.Generic;

namespace Calritia.Sim
{
    public sealed class Passenger { public Kind Dest; }

    public sealed class Station
    {
        public int Id;
        public StationDef Def;
        public readonly List<Passenger> Waiting = new List<Passenger>();
        public float Overcrowd;
        public bool Hub;
        public int Capacity { get { return Hub ? GameSim.HubCapacity : GameSim.StationCapacity; } }
        /// <summary>
        /// A station exactly at Capacity is not yet over; one more waiting passenger makes it so.
        /// </summary>
        public bool Over { get { return Waiting.Count > Capacity; } }
        public float SpawnTimer;
        public float Age;
        public P2 Pos;
        public Kind Kind;
    }

    public sealed class Tram
    {
        public Line Line;
        public int Idx;
        public int Next;
        public float T;
        public float Dwell;
        public readonly List<Passenger> Riders = new List<Passenger>();
        public int Dir = 1;
        public float OpTimer;
        public int Carriages;
        /// <summary>
        /// Each carriage adds one more block of seats, so 2 carriages give 3 × TramSeats.
        /// </summary>
        public int Capacity { get { return GameSim.TramSeats * (1 + Carriages); } }
        public bool AtStop = true;
    }

    public sealed class Line
    {
        public int Id;
        public readonly List<Station> Stops = new List<Station>();
        public readonly List<Tram> Trams = new List<Tram>();
        public bool Loop;
        public bool[] Bends = new bool[0];
        public bool Active { get { return Stops.Count >= 2; } }
        /// <summary>
        /// A loop adds the closing segment from the last stop back to the first: 4 stops give 4
        /// segments looped and 3 otherwise, and fewer than 2 stops give 0.
        /// </summary>
        public int SegmentCount { get { return Active ? (Loop ? Stops.Count : Stops.Count - 1) : 0; } }
    }

    public readonly struct SimEvent
    {
        public readonly SimEventType Type;
        public readonly Station Station;
        public readonly Kind Kind;
        public SimEvent(SimEventType type, Station station, Kind kind = default) { Type = type; Station = station; Kind = kind; }
    }
}
