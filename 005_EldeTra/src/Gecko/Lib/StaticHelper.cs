/*
 * Shares readings across the process as static members, most with a counter beside them. The
 * temperatures start at -999 and the pressure at 100.0, and nothing here locks them. Also adds an
 * in-place sort for ObservableCollection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace Gecko.Lib
{
    public static class StaticHelper
    {
        public static double ChamberPressure = 100.0;
        public static int ChamberPressureCnt { get; set; }

        public static double ChamberTemperature = -999.0;
        public static double SatTemp =-999.0;
        public static int SatTempCnt = 0;

        public static int ChamberTemperatureCnt { get; set; }

        public static double[] Prt2Temps = new double[] { -999, -999, -999, -999, -999 };

        public static int VoegtlinFlowCnt { get; set; }

        public static double VoegtlinFlowValue { get; set; }

        /// <summary>
        /// Sorts through Move calls, so bound views see moves rather than a reset. The i-th item of
        /// the sorted copy is found with IndexOf and moved to index i.
        /// </summary>
        public static void Sort<T>(this ObservableCollection<T> collection, Func<T, T> keySelector) where T : IComparable
        {
            List<T> sorted = collection.OrderBy(keySelector).ToList();
            for (int i = 0; i < sorted.Count(); i++)
                collection.Move(collection.IndexOf(sorted[i]), i);
        }
    }
}
