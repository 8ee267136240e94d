// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.Configuration
{
    /// <summary>What an upgrade step sees and changes of the configuration.</summary>
    public interface IAutoConfigurationVersionContext
    {
        IEnumerable<EntityBase> Entities { get; }

        void UpdateEntity(EntityBase entity);
    }
}
