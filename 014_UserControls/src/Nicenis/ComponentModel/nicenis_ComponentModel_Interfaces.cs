/*
 * Declares event-argument contracts for property value changes, each in an untyped object form and
 * a generic form; the Changing pair differs from the Changed pair only by a settable NewValue.
 */
namespace Nicenis.ComponentModel
{
	public interface IPropertyValueChangedEventArgs
	{
		string PropertyName
		{
			get;
		}

		object OldValue
		{
			get;
		}

		object NewValue
		{
			get;
		}
	}

	public interface IPropertyValueChangedEventArgs<T>
	{
		string PropertyName
		{
			get;
		}

		T OldValue
		{
			get;
		}

		T NewValue
		{
			get;
		}
	}

	public interface IPropertyValueChangingEventArgs
	{
		string PropertyName
		{
			get;
		}

		object OldValue
		{
			get;
		}

		object NewValue
		{
			get;
			// The setter appears only in the Changing variants, so a receiver of these arguments
			// can write a replacement value.
			set;
		}
	}

	public interface IPropertyValueChangingEventArgs<T>
	{
		string PropertyName
		{
			get;
		}

		T OldValue
		{
			get;
		}

		T NewValue
		{
			get;
			set;
		}
	}
}
