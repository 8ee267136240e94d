// Plain stand-in of the forecasting platform.
using System.Collections;

namespace OndeoSystems.Em2s
{
    /// <summary>Argument checks.</summary>
    public static class ValidationHelper
    {
        /// <summary>Throws <see cref="ArgumentNullException"/> when the value is null.</summary>
        public static void IsNotNull(object value, string parameterName = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }

        /// <summary>Throws <see cref="ArgumentNullException"/> for a null sequence and <see cref="ArgumentException"/> for a null item.</summary>
        public static void AllItemsAreNotNull(IEnumerable items, string parameterName = null)
        {
            IsNotNull(items, parameterName);
            foreach (var item in items)
            {
                if (item == null)
                {
                    throw new ArgumentException("The collection contains a null item.", parameterName);
                }
            }
        }
    }
}
