/*
 * Works out which distinct elements to remove and which to add to go from one collection to
 * another. For example, from {1,2,3} to {2,4} it returns Removed {1,3} and Added {4}.
 */
namespace Dratavo.Connect.Common.Extensions
{
	public static class SetDifference
	{
		public static (T[] Removed, T[] Added) CalculateTransition<T>(this IEnumerable<T> from, IEnumerable<T> to)
		{
			var currentElements = from.ToHashSet();
			var targetElements = to.ToHashSet();

			if (!currentElements.Any())
				return (Array.Empty<T>(), targetElements.ToArray());

			var intersection = currentElements.Intersect(targetElements).ToHashSet();

			return (currentElements.Except(intersection).ToArray(), targetElements.Except(intersection).ToArray());
		}
	}
}
