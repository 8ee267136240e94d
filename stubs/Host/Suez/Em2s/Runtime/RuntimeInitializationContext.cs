// Plain stand-in of the forecasting platform.
using Microsoft.Extensions.Configuration;

namespace Suez.Em2s.Runtime
{
    /// <summary>Given to a module at runtime initialisation: the configuration and the features to set up.</summary>
    public class RuntimeInitializationContext
    {
        public RuntimeInitializationContext(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public RuntimeFeatures Features { get; } = new();
    }
}
