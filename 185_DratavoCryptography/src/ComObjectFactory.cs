// ReSharper disable once CheckNamespace
namespace Dratavo.Cryptography
{
	/// <summary>
	/// Com objects.
	/// </summary>
	public static class ComObjectFactory
	{
		/// <summary>
		/// Creates a wrapped com object.
		/// </summary>
		/// <param name="guid">The unique id of the com object.</param>
		/// <returns>An instantiated com object.</returns>
		public static object? CreateWrappedComObject(Guid guid)
		{
			// Instantiation can throw, for example when the class is not registered, rather than
			// returning null.
			dynamic? enrollment = CreateComObject(guid);
			if (enrollment == null)
			{
				return null;
			}

			// Exceptions reported to the wrapper are discarded, so failures inside COM calls go
			// unreported.
			Action<Exception> exceptionAction = e => { };

			return new DynamicObjectWrapper(enrollment, exceptionAction);
		}

		/// <summary>
		/// Creates an instance of the object.
		/// </summary>
		/// <param name="guid">The guid.</param>
		/// <returns>An instance of the object if it can be instantiated or null otherwise.</returns>
		public static object? CreateComObject(Guid guid)
		{
			// Outside Windows, or for an unknown CLSID, this can yield null or a type that fails
			// to instantiate.
			var comType = Type.GetTypeFromCLSID(guid);
			if (comType == null)
			{
				return null;
			}

			// NOTE: Nonpublic since there might be assembly info security issues stopping us from finding an internal constructor.
			return Activator.CreateInstance(comType, true);
		}
	}
}
