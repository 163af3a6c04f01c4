/*
 * Checks that AircraftDataToString joins the fields with '#' in struct order and rounds each field
 * to its own number of decimals. It also checks that the line keeps '.' decimals when the current
 * culture uses commas.
 */
using System.Globalization;
using System.Threading;
using MSFS_Tracker;
using Xunit;

public class AircraftDataHelperTests
{
    [Fact]
    public void LineKeepsFieldOrderRoundingAndPointDecimalsUnderACommaCulture()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // nl-NL writes decimals with a comma, so text that depends on the culture would show
        // "52,30912".
        Thread.CurrentThread.CurrentCulture = new CultureInfo("nl-NL");
        try
        {
            var data = new AircraftData
            {
                title = "C172", altitude = 3500.6, latitude = 52.309123, longitude = -4.763889, pitch = -2.346,
                bank = 10.5, heading = 271.26, airspeed = 110.44, groundspeed = 105.96, verticalspeed = 8.33,
                simOnGround = 1, ambientWindSpeed = 12.4, ambientWindDirection = 240.4, ambientTemperature = 8.65,
                baroPressure = 29.921, fuelTotalQuantity = 120.6, parkingState = 0,
            };
            // Worked roundings: altitude 3500.6 becomes 3501, heading 271.26 becomes 271.3, wind
            // direction 240.4 becomes 240, and fuel 120.6 becomes 121.
            Assert.Equal("C172#3501#52.30912#-4.76389#-2.35#10.50#271.3#110.4#106.0#8.3#1#12.4#240#8.7#29.92#121#0",
                AircraftDataHelper.AircraftDataToString(data));
        }
        finally
        {
            // Restored so that later tests on this thread keep their culture.
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}
