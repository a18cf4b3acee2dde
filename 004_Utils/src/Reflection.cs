namespace Utils
{
	public static class Reflection
	{
		public static string GetMethodName(int stackFrameIndex)
		{ // stackFrameIndex böser Trick: 1: Im jeweiligen Kontext, 2: Aufrufer des Kontextes
			System.Diagnostics.StackTrace sf = new System.Diagnostics.StackTrace();
			// Index 0 is this method, 1 its caller, 2 the caller's caller.
			System.Diagnostics.StackFrame frame = sf.GetFrame(stackFrameIndex);

			//wir holen uns nun aus dem so erhaltenen StackFrame die zugeordnete methode per GetMethod
			return frame.GetMethod().Name;
		}
		public static string GetMyMethodName()
		{
			return GetMethodName(2);
		}
		public static string GetMyPropertyName()
		{ // Gibt Property-Namen der Property d er Funktion zurück die sie aufruft
			// Drops the four-char "get_" or "set_" prefix of an accessor; a shorter name throws.
			return GetMethodName(2).Substring(4);
		}
	}
}
