namespace Calritia.Sim;

/// <summary>
/// Order-sensitive if these values are stored or compared numerically.
/// </summary>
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
