/*
 * Holds one nullable flag that starts out unset (null).
 */
using System;

namespace Utils
{
	public class NullTypes
	{
		public bool? Boolean = null;
	}
}
