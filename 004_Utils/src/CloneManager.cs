using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Utils
{
	public static class CloneManager
	{


		/// <summary>
		/// Copy's the source object.
		/// </summary>
		/// <typeparam name="T">The type of the object.</typeparam>
		/// <param name="source">The source object to copy.</param>
		/// <returns>The copied object.</returns>
		/// <example>
		/// A demonstration of the auto copy functionality.
		/// <code>
		/// public class Customer
		///	{
		///	}
		/// 
		/// . . .
		/// 
		///	// Create a new customer object.
		///	var originalCustomer = new Customer();
		///	 
		///	// Load it up with some data.
		///	. . .
		///	 
		///	// Create a copy of the customer.
		///	var newCustomer = CloneManager.CopyObject(originalCustomer);
		/// </code>
		/// </example>
		public static T CopyObject<T>(T source)
		{
			// Checks the static type T, so a serializable subclass behind a non-serializable T is
			// rejected.
			if (!typeof(T).IsSerializable)
			{
				throw new ArgumentException("The type " + typeof(T).Name + " must be serializable.", "source");
			}

			// Don't serialize a null object, simply return the default for that object
			if (Object.ReferenceEquals(source, null))
			{
				// Null gives default(T) without serializing.
				return default(T);
			}

			IFormatter formatter = new BinaryFormatter();
			Stream stream = new MemoryStream();
			using (stream)
			{
				formatter.Serialize(stream, source);
				// The stream is rewound so deserialization reads from the start.
				stream.Seek(0, SeekOrigin.Begin);
				return (T)formatter.Deserialize(stream);
			}
		}
	}
}
