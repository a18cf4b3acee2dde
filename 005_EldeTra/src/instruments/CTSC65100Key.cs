using System.IO.Ports;
using System.Windows.Threading;
using CTS_AK3240;
using EldeTra.AbtCommon;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Common;
using EldeTra.RemoteServer.Utils;
using EldeTra.Utils;
using EldeTra.Utils.Log;
using EldeTra.Utils.Log.Channel;
namespace EldeTra.instruments
{
	/// <summary>
	/// Actual and setpoint keys are declared in pairs, temperature first and then RH.
	/// </summary>
	public enum CTSC65100Key
	{
		ActualTemperature,
		SetPtTemperature,
		ActualRH,
		SetPtRH,
	}
}
