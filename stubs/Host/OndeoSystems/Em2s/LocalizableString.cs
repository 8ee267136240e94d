// Plain stand-in of the forecasting platform.
using System.Linq.Expressions;
using System.Reflection;

namespace OndeoSystems.Em2s
{
    /// <summary>A text given literally or read from a resource class when shown.</summary>
    public class LocalizableString
    {
        private readonly Func<string> text;

        private LocalizableString(Func<string> text)
        {
            this.text = text;
        }

        public static LocalizableString FromString(string value) => new(() => value);

        public static LocalizableString FromResource(Expression<Func<string>> resource) => new(resource.Compile());

        /// <summary>Reads the static string property <paramref name="resourceName"/> of <paramref name="resourceType"/>.</summary>
        public static LocalizableString FromResource(Type resourceType, string resourceName)
        {
            var property = resourceType.GetProperty(resourceName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                           ?? throw new ArgumentException($"{resourceType.Name} has no resource '{resourceName}'.", nameof(resourceName));
            return new(() => (string)property.GetValue(null));
        }

        public override string ToString() => text();
    }
}
