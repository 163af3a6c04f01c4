using System.Runtime.InteropServices;

/// <summary>
/// One reading of the user aircraft. The field order follows the AddToDataDefinition calls in
/// SimConnectManager, so that the block of bytes SimConnect returns maps onto it field by field.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
public struct AircraftData
{
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string title;
    public double altitude;
    public double latitude;
    public double longitude;
    public double pitch;
    public double bank;
    public double heading;
    public double airspeed;
    public double groundspeed;
    public double verticalspeed;
    public double simOnGround;
    public double ambientWindSpeed;
    public double ambientWindDirection;
    public double ambientTemperature;
    public double baroPressure;
    public double fuelTotalQuantity;
    public double parkingState;
}
