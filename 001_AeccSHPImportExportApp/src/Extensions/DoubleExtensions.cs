using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using System;

namespace AeccSHPImportExportApp.Extensions
{    
    /// <summary>
    /// This class has extension methods for double datatype
    /// </summary>
    public static class DoubleExtensions
    {
        /// <summary>
        /// THis extension method returns the station string
        /// </summary>
        /// <param name="val"></param>
        /// <param name="alignObjId"></param>
        /// <returns></returns>
        public static string GetStationString(this double val, object alignObjId)
        {
            ObjectId objid = (ObjectId)alignObjId;
            // With no alignment, the plain number is returned without a station format.
            if (objid.IsNull) return val.ToString();
            // The id is opened through the active document's transaction, so the alignment has to
            // belong to that document.
            using (var tr = Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                var alignment = objid.GetObject(OpenMode.ForRead) as Alignment;
                // Values outside the alignment are clamped to the start or end station. For
                // example, with stations 0 to 500, a value of 620 is shown as station 500.
                if (val < alignment.StartingStation)
                    return alignment.GetStationStringWithEquations(alignment.StartingStation);
                else if (val > alignment.EndingStation)
                    return alignment.GetStationStringWithEquations(alignment.EndingStation);
                return alignment.GetStationStringWithEquations(val);
            }
        }

        /// <summary>
        /// This servuce method gets the Arch length from mid-ordinate distance to the opposite line
        /// </summary>
        /// <param name="midOrdinateDistance"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public static double GetArchLengthFromMidOrdinateDistance(this double midOrdinateDistance, double radius)
        {
            // The central angle is 2·acos((R−m)/R). For example, R=10 and m=10 give acos(0)=π/2,
            // so the angle is π and the arc is about 31.42. Any m outside 0..2R gives NaN.
            double angle = 2 * Math.Acos((radius - midOrdinateDistance) / radius);
            double archLength = radius * angle;
            return archLength;
        }

        /// <summary>
        /// This extension method compares two double values for equality
        /// </summary>
        /// <param name="number"></param>
        /// <param name="number2"></param>
        /// <returns></returns>
        public static bool AreEqual(this double number, double number2)
        {
            // The tolerance is relative to the first number: 1e-5 of it. So comparing 100 with
            // 100.0005 gives true, while a first number of 0 only matches exactly 0, and swapping
            // the arguments can change the result.
            double epsilon = Math.Abs(number * 0.00001);
            if (Math.Abs(number - number2) <= epsilon)
                return true;
            else
                return false;
        }

        /// <summary>
        /// This extension method convers a degrees to radians
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static double DegreeToRadians(this double number)
        {
            return Math.PI * number / 180.0;
        }

        /// <summary>
        /// This extension method converts radians to degrees
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static double RadianToDegrees(this double number)
        {
            return number * (180.0/Math.PI) ;
        }

        /// <summary>
        /// THis extension method checks for NaN and returns -ve value if found
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static double CheckForNaN(this double number)
        {
            // NaN becomes -1e20, a sentinel value that callers can compare against, since NaN is
            // never equal to anything.
            if (double.IsNaN(number))
                return -1e20;
            else
                return number;
        }
    }
}
