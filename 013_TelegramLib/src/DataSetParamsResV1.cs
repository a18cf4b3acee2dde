namespace TelegramLib
{
	/// <summary>
	/// Reply of an instrument that confirms a set request with its own data class.
	/// </summary>
	public class DataSetParamsResV1 : DataBase
	{
		#region Parameters

		public override string Subtype { get; } = nameof(DataSetParamsResV1);

		#endregion
	}
}
