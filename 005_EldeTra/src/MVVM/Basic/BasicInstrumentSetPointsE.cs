/*
 * Set-point keys: Start is 0 and each later member counts up by one, so SetPoint2 is 5.
 */
namespace EldeTra.MVVM.Basic
{
	public enum BasicInstrumentSetPointsE
	{
		Start = 0,
		DurationInMin,
		DurationInSec,
		Status,
		SetPoint1,
		SetPoint2
	}
}
