/*
 * Clamps numbers into ranges and filters strings down to letters and digits. The static Limit
 * overloads clamp a value to low and high bounds. Range<T> lets subclasses define overflow and
 * underflow tests, and DoubleRange clamps through Conv.Begrenzen, which takes the maximum before
 * the minimum.
 */
using System;
using System.Linq;
using System.Text;

namespace Utils
{
	public static class Ranges
	{
		public static bool RemoveNotAnumeric(ref string str, char?[] spezChars)
		{ // gibt true zurück falls Zeichen entfernt wurden
			bool ret = false;
			StringBuilder buffer = new StringBuilder(255);

			foreach (char cha in str)
			{
				// Only ASCII letters and digits pass here; umlauts and other non-ASCII letters are
				// treated like special characters.
				if( ! ((cha >= 'A' && cha <= 'Z') || (cha >= 'a' && cha <= 'z') || (cha >= '0' && cha <= '9') ))
				{ // Es ist nicht sicher, das wir was anzuhängen haben

					// ret is set before the search and restored if the character is listed, so a
					// kept special character never marks the string as changed. For "a-b" with '-'
					// listed, ret stays false.
					bool removedBefore = ret;
					ret = true;
					// A non-alphanumeric character is dropped unless listed in spezChars.
					if (spezChars != null)
					{
						foreach (char spez in spezChars)
						{
							if (cha == spez)
							{ // Ist doch sicher!
								buffer.Append(cha);
								ret = removedBefore;
								break;
							}
						}
					}
				}
				else
				{ // Das ist sicher ein anzuhängender Buchstabe
					buffer.Append(cha);
				}
			}
			str = buffer.ToString();
			return ret;
		}
		public static bool IsAnumeric(string str, char?[] spezChars)
		{
			string s = str;
			// Works on a local copy, so the caller's string is untouched; the result is true when
			// nothing would be removed.
			return ! RemoveNotAnumeric(ref s, spezChars);
		}
		public static bool Limit(ref double valRef, double loLimit, double hiLimit)
		{
			bool ret = false;
			if (valRef < loLimit)
			{ valRef = loLimit; ret = true; }
			else
			{ if (valRef > hiLimit) { valRef = hiLimit; ret = true; } }
			return ret;
		}
		public static double Limit(double val, double loLimit, double hiLimit)
		{
			if (val < loLimit) val = loLimit;
			else if (val > hiLimit) val = hiLimit;
			return val;
		}
		public static ushort Limit(ushort val, UInt16 loLimit, UInt16 hiLimit)
		{
			if (val < loLimit) val = loLimit;
			else if (val > hiLimit) val = hiLimit;
			return val;
		}
		public static int Limit(int val, int loLimit, int hiLimit)
		{
			if (val < loLimit) val = loLimit;
			else if (val > hiLimit) val = hiLimit;
			return val;
		}

		public abstract class Range<T>
		{
			public T MaxValue { get; set; }
			public T MinValue { get; set; }

			public abstract bool IsOverflow(T value);
			public abstract bool IsUnderflow(T value);
			public abstract T GetLimitedValue(T value, out bool limited);

			public bool IsOutOfRange(T value)
			{
				return this.IsOverflow(value) || this.IsUnderflow(value);
			}

			public T GetLimitedValue(T value)
			{
				bool limited;
				return this.GetLimitedValue(value, out limited);
			}
		}
		public class DoubleRange : Range<double>
		{
			public override bool IsOverflow(double value)
			{
				return (value > this.MaxValue);
			}

			public override bool IsUnderflow(Double value)
			{
				return (value < this.MinValue);
			}

			public override double GetLimitedValue(double value, out bool limited)
			{
				double val = value;
				// Out-of-range values are clamped, and in-range values come back unchanged with
				// limited false. For example, with a range of 0 to 10, a value of 12 gives 10 and
				// limited true.
				limited = IsOutOfRange(value);
				if (limited) { Conv.Begrenzen(ref val, this.MaxValue, this.MinValue); }
				return val;
			}
		}
	}
}
