// Plain stand-in of the forecasting platform.
namespace Suez.Em2s.Configuration.Services
{
    /// <summary>Takes the description of the configurator form of each type.</summary>
    public interface IFormMetadataService
    {
        /// <summary>Starts the form of <typeparamref name="T"/>; fields not listed follow <paramref name="behavior"/>.</summary>
        TypeFormBuilder<T> ForType<T>(AllFieldsBehavior behavior);
    }
}
