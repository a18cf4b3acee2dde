namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
	/// <summary>
	/// Holds no data.
	/// </summary>
	public class TestRecord
	{
		public TestRecord()
		{
			//Note: This is a dummy class to remind user
			//to use the ScriptResult and ScriptResults class.
		}
	}
}
