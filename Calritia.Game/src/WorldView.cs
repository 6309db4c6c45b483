using UnityEngine;
using Calritia.Sim;

namespace Calritia.Game
{
    /// <summary>A grip on one end of a line.</summary>
    public struct Handle
    {
        /// <summary>the line</summary>
        public Line Line;

        /// <summary>which end of the line</summary>
        public int End;

        /// <summary>where the grip is drawn</summary>
        public Vector2 Tip;
    }

    public enum Entrance
    {
        None,

        City,

        All
    }

    /// <summary>one entry of a menu</summary>
    public struct MenuItem
    {
        /// <summary>optional color dot shown beside the label</summary>
        public Color32? Dot;

        /// <summary>the text shown</summary>
        public string Label;

        /// <summary>whether the item can be pressed</summary>
        public bool Enabled;

        /// <summary>shown as a destructive action</summary>
        public bool Danger;

        /// <summary>pressed</summary>
        public System.Action Act;
    }

    /// <summary>everything the game screen's overlay shows for one frame</summary>
    public struct HudFrame
    {
        /// <summary>the selected line</summary>
        public Line Selected;

        public int Speed;

        public int Tool;

        public bool Fits;

        public bool Lifted;

        public bool ToDepot;

        public bool OverReady;

        public bool MapBusy;

        public bool CallDock;

        /// <summary>absent when nothing is being said</summary>
        public string Toast;

        public string Coach;

        /// <summary>where the pointer is</summary>
        public UnityEngine.Vector2 Pointer;

        /// <summary>
        /// This is a reference in a struct, so copies of a frame share the same list.
        /// </summary>
        public System.Collections.Generic.List<Handle> Arrows;
    }

    public enum Mode
    {
        Classic,

        Calm,

        Daily
    }
}
