namespace Calritia.Sim;

/// <summary>The choices offered at the end of a week.</summary>
public enum Upgrade { Line, Carriage, Bridges, Hub }

/// <summary>Events raised by the simulation.</summary>
public enum SimEventType
{
    StationOpened, Boarded, Delivered,
    WeekEnded,
    GameOver,
    BridgeGranted,
    DayStarted,
}
