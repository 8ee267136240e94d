// Plain stand-in of the forecasting platform.
using System.Collections.ObjectModel;

namespace OndeoSystems.Em2s
{
    /// <summary>Bulk operations on collections and sequences.</summary>
    public static class CollectionHelper
    {
        /// <summary>Adds every item, in order.</summary>
        public static void AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>Runs the action on every item, in order.</summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
