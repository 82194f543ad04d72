// Stand-in for the maker's framework: extension methods of the System.PrivateExtensions namespace.
using System.Collections.Generic;
using System.Linq;

namespace System.PrivateExtensions
{
	public static class AllalioPrivateExtensions
	{
		/// <summary>A copy of the items taken while holding the lock on syncRoot.</summary>
		public static T[] ToArrayLock<T>(this IEnumerable<T> source, object syncRoot)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			lock (syncRoot ?? source)
				return source.ToArray();
		}
	}
}
