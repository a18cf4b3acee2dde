/*
 * Temperature set point in SI, loaded lazily: while the backing field holds double.MinValue, the
 * getter replaces it with the stored SetPtTemperature value from the instrument data.
 */
using System;

using DRASATIX.WPF.Tools.Physics;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.instruments;

namespace EldeTra.MVVM.Fluke7011
{
    public partial class MFluke7011Reader
    {

        public double TemperatureSetPt
        {
            get
            {
                if (_temperatureSetPt.CompareTo(double.MinValue) == 0)
                {
                    _temperatureSetPt = _data.GetValueInUnitSI(Fluke7011Key.SetPtTemperature.ToString());
                }
                return _temperatureSetPt;
            }
            set { _temperatureSetPt = value; }
        }


    }
}
