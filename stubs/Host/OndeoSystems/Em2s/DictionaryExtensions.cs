// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s
{
    /// <summary>Bulk operations on dictionaries.</summary>
    public static class DictionaryExtensions
    {
        /// <summary>Adds every pair; a key already present throws <see cref="ArgumentException"/>.</summary>
        public static void AddRange<TKey, TValue>(this Dictionary<TKey, TValue> dictionary,
                                                  IEnumerable<KeyValuePair<TKey, TValue>> items)
            where TKey : notnull
        {
            foreach (var item in items)
            {
                dictionary.Add(item.Key, item.Value);
            }
        }
    }
}
