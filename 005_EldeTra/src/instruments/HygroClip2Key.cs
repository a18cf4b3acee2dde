/*
 * Ten keys, numbered 0 to 9 in order, so Humidity is 6 and Temperature is 9.
 */
using EldeTra;
using EldeTra.instruments;

namespace EldeTra.instruments
{
    public enum HygroClip2Key { HumidityCNT, HumidityH0, HumidityA1, HumidityA2, HumidityTK, HumiditySQ, Humidity, TemperatureCNT, TemperatureCorr, Temperature }
}
