namespace TelegramLib
{
	/// <summary>
	/// Common reply of the instrument when a request went through and has nothing to return.
	/// </summary>
	public class DataCmnResultV1 : DataBase
	{
		#region Parameters

		public override string Subtype { get; } = nameof(DataCmnResultV1);

		#endregion
	}
}
