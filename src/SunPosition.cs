using System;

namespace VirtualGreenPlanner
{
    /// <summary>
    /// Calculates the sun's position given time and latitude and longitude.
    /// 
    /// Based on the NOAA Solar Calculator: http://www.srrb.noaa.gov/highlights/sunrise/solareqns.PDF,
    /// but with formulas adjusted for radians and with no atmospheric correction.
    /// 
    /// Everything is okay, except the elevation of the sun isn't accurate at lower elevations,
    /// mainly because we don't correct for atmospheric refraction.
    /// </summary>
    public static class SunPosition
    {
        const double Deg2Rad = Math.PI / 180.0;
        const double Rad2Deg = 180.0 / Math.PI;
    
        /// <summary>
        /// Calculate the sun's position for the given date, latitude, and longitude in
        /// radians.
        /// </summary>
        public static void CalculateSunPosition(DateTime dateTime, double latitude, double longitude, out double outAzimuth, out double outAltitude)
        {
            // Convert to UTC  
            dateTime = dateTime.ToUniversalTime();
    
            // Number of days from J2000.0.  
            double julianDate = 367 * dateTime.Year - (int)((7.0 / 4.0) * (dateTime.Year + (int)((dateTime.Month + 9.0) / 12.0))) 
                + (int)(275.0 * dateTime.Month / 9.0) 
                + dateTime.Day - 
                730531.5;
    
            // Here the day count is at midnight UTC. The time of day is added further down.
            double julianCenturies = julianDate / 36525.0;
    
            // Sidereal Time
            double siderealTimeHours = 6.6974 + 2400.0513 * julianCenturies;
    
            // Sidereal time runs 366.2422/365.2422 ≈ 1.00274 times as fast as solar time, so the
            // hours of the day are scaled by that ratio.
            double siderealTimeUT = siderealTimeHours + 
                (366.2422/365.2422) * dateTime.TimeOfDay.TotalHours;

            // Hours become degrees at 15 per hour. Then longitude, in degrees, is added to give
            // local sidereal time.
            double siderealTime = siderealTimeUT * 15 + longitude;
    
            // Refine to number of days (fractional) to specific time.  
            julianDate = julianDate + dateTime.TimeOfDay.TotalHours / 24.0;
            // The solar coordinates below use this exact instant. Sidereal time above uses
            // midnight plus the scaled hours instead.
            julianCenturies = julianDate / 36525.0;
    
            // Solar Coordinates 
            double meanLongitude = CorrectAngle(Deg2Rad * (280.466 + 36000.77 * julianCenturies));

            double meanAnomaly = CorrectAngle(Deg2Rad * (357.529 + 35999.05 * julianCenturies));

            double equationOfCenter = Deg2Rad * ((1.915 - 0.005 * julianCenturies) * Math.Sin(meanAnomaly) 
                + 0.02 * Math.Sin(2 * meanAnomaly));
    
            double elipticalLongitude = CorrectAngle(meanLongitude + equationOfCenter);
    
            double obliquity = (23.439 - 0.013 * julianCenturies) * Deg2Rad;
    
            // Right Ascension 
            double rightAscension = Math.Atan2(Math.Cos(obliquity) * Math.Sin(elipticalLongitude), 
                Math.Cos(elipticalLongitude));
    
            // Atan2 keeps right ascension in (-π, π].
            double declination = Math.Asin(Math.Sin(rightAscension) * Math.Sin(obliquity));
    
            // Horizontal Coordinates 
            double hourAngle = CorrectAngle(siderealTime * Deg2Rad) - rightAscension;
            // Hour angles above π are brought back by one full turn.
            if (hourAngle > Math.PI) 
            { 
                hourAngle -= 2 * Math.PI; 
            }
    
            // Latitude and longitude come in as degrees. Both outputs are in radians.
            double altitude = Math.Asin(Math.Sin(latitude * Deg2Rad) * Math.Sin(declination) + 
                Math.Cos(latitude * Deg2Rad) * Math.Cos(declination) * Math.Cos(hourAngle));
    
            // Nominator and denominator for calculating Azimuth angle 
            double azimuthNominator = -Math.Sin(hourAngle);
            double azimuthDenominator = (Math.Tan(declination) * Math.Cos(latitude * Deg2Rad) - 
                Math.Sin(latitude * Deg2Rad) * Math.Cos(hourAngle));
    
            // Atan only covers (-π/2, π/2), so the checks below move the result into its quadrant,
            // giving an azimuth in [0, 2π). A zero denominator divides to infinity, and Atan then
            // returns ±π/2.
            double azimuth = Math.Atan(azimuthNominator / azimuthDenominator);
    
            if (azimuthDenominator < 0) 
            { 
                // In 2nd or 3rd quadrant
                azimuth = azimuth + Math.PI; 
            } 
            else if (azimuthNominator < 0) 
            { 
                // In 4th quadrant
                azimuth = azimuth + 2 * Math.PI; 
            }
    
            outAltitude = altitude; 
            outAzimuth = azimuth; 
        }
        
        /// <summary>
        /// Maps an angle into [0, 2π]. For example, -π/2 becomes 3π/2 and 5π becomes π. A negative
        /// exact multiple of 2π returns 2π, not 0.
        /// </summary>
        private static double CorrectAngle(double angleInRadians)
        {
            if (angleInRadians < 0)
            {
                return 2 * Math.PI - (Math.Abs(angleInRadians) % (2 * Math.PI));
            }
            else if (angleInRadians > 2 * Math.PI) 
            { 
                return angleInRadians % (2 * Math.PI);
            }

            return angleInRadians;
        }
    }
}
