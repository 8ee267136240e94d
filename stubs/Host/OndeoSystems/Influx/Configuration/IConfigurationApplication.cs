// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s;

namespace OndeoSystems.Influx.Configuration
{
    /// <summary>The configuration an import works on.</summary>
    public interface IConfigurationApplication
    {
        IEnumerable<EntityBase> Entities { get; }

        string WorkingDirectory { get; }
    }
}
