namespace TelegramLib
{
	/// <summary>
	/// Reply of an instrument that confirms a SetSmartDeviceInfo request with its own data class.
	/// </summary>
	public class DataSetSmartDeviceInfoResV1 : DataBase
	{
		#region Parameters

		public override string Subtype { get; } = nameof(DataSetSmartDeviceInfoResV1);

		#endregion
	}
}
