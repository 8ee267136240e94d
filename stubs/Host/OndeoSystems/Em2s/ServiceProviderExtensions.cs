// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s
{
    /// <summary>Typed service lookup.</summary>
    public static class ServiceProviderExtensions
    {
        /// <summary>Returns the service of type <typeparamref name="T"/>; null when the provider has none.</summary>
        public static T GetService<T>(this IServiceProvider provider) => (T)provider.GetService(typeof(T));
    }
}
