using System.Runtime.CompilerServices;

namespace SYMETRO.Processes
{
	/// <summary>
	///   Provides a collection for keeping track of the staff involved.
	/// </summary>
	internal class StringDictionary2 : System.Collections.Specialized.StringDictionary
	{
		/// <summary>
		///   Determines if this collection contians all of the specified <paramref name="keys"/>.
		/// </summary>
		/// <param name="keys">The kyes to be tested for.</param>
		/// <returns>
		///   <see langword="true"/> if all of the specified <paramref name="keys"/> occur within the collection.
		/// </returns>
		public bool ContainsKeysAll(string[] keys)
		{
			// An empty array returns true, because there is no key that is missing. A null array
			// throws when the loop starts.
			foreach (string key in keys) {
				if (!this.ContainsKey(key)) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		///   Determines if this collection contians any of the specified <paramref name="keys"/>.
		/// </summary>
		/// <param name="keys">The kyes to be tested for.</param>
		/// <returns>
		///   <see langword="true"/> if any of the specified <paramref name="keys"/> occur within the collection.
		/// </returns>
		public bool ContainsKeysAny(string[] keys)
		{
			// An empty array returns false, because no key is found. The loop stops at the first
			// key that is present.
			foreach (string key in keys) {
				if (this.ContainsKey(key)) {
					return true;
				}
			}
			return false;
		}
	}
}
