/*
 * Turns one AircraftData sample into a single '#'-separated line. Fields always appear in the same
 * order, and each number is rounded to a fixed number of decimals.
 */
using System.Globalization;

namespace MSFS_Tracker
{
    public static class AircraftDataHelper
    {
        public static string AircraftDataToString(AircraftData aircraftData)
        {
            // Order and precision define the output line. With the invariant culture the decimal
            // separator is always '.', whatever the machine's locale. For example, altitude
            // 1234.56 becomes "1235", and latitude 52.1234567 becomes "52.12346".
            string[] data =
            {
                aircraftData.title,
                aircraftData.altitude.ToString("0", CultureInfo.InvariantCulture),
                aircraftData.latitude.ToString("0.00000", CultureInfo.InvariantCulture),
                aircraftData.longitude.ToString("0.00000", CultureInfo.InvariantCulture),
                aircraftData.pitch.ToString("0.00", CultureInfo.InvariantCulture),
                aircraftData.bank.ToString("0.00", CultureInfo.InvariantCulture),
                aircraftData.heading.ToString("0.0", CultureInfo.InvariantCulture),
                aircraftData.airspeed.ToString("0.0", CultureInfo.InvariantCulture),
                aircraftData.groundspeed.ToString("0.0", CultureInfo.InvariantCulture),
                aircraftData.verticalspeed.ToString("0.0", CultureInfo.InvariantCulture),
                aircraftData.simOnGround.ToString("0"),
                aircraftData.ambientWindSpeed.ToString("0.0", CultureInfo.InvariantCulture),
                aircraftData.ambientWindDirection.ToString("0", CultureInfo.InvariantCulture),
                aircraftData.ambientTemperature.ToString("0.0", CultureInfo.InvariantCulture),
                aircraftData.baroPressure.ToString("0.00", CultureInfo.InvariantCulture),
                aircraftData.fuelTotalQuantity.ToString("0", CultureInfo.InvariantCulture),
                aircraftData.parkingState.ToString("0")
            };
            // Seventeen values give sixteen '#' separators. If the title itself contains '#', a
            // reader that splits on '#' sees extra fields.
            return string.Join("#", data);
        }
    }
}
