namespace Calritia.Sim;

/// <summary>One station kind.</summary>
public enum Kind { Uy, Bozor, Ish, Oqish, Shifo, Ziyorat }
