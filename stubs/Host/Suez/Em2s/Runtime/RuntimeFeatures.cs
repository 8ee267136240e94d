// Plain stand-in of the forecasting platform.
using Suez.Em2s.Application.Configurator;

namespace Suez.Em2s.Runtime
{
    /// <summary>The features a module can set up at runtime initialisation.</summary>
    public class RuntimeFeatures
    {
        public ConfiguratorOptions ConfiguratorOptions { get; } = new();

        /// <summary>Runs <paramref name="configure"/> on the configurator options.</summary>
        public void Configurator(Action<ConfiguratorOptions> configure) => configure(ConfiguratorOptions);
    }
}
