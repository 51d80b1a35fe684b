using System;

namespace STUCommonLib
{
    public class ValueCheckHelper
    {
        private static readonly string[] units = { "M", "G", "T", "P", "E" };

        /// <summary>
        /// Scales a MH/s figure to the largest prefix that keeps it at 1 or more and answers the
        /// scaled value, rounded to two places, with the prefix in unit.
        /// </summary>
        public static decimal CalcUnit(decimal mhs, out string unit)
        {
            int i = 0;
            while (Math.Abs(mhs) >= 1000 && i < units.Length - 1)
            {
                mhs /= 1000;
                i++;
            }
            unit = units[i];
            return Math.Round(mhs, 2);
        }
    }
}
