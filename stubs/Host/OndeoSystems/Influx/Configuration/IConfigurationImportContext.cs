// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s;

namespace OndeoSystems.Influx.Configuration
{
    /// <summary>What an import service sees and changes of the configuration.</summary>
    public interface IConfigurationImportContext
    {
        IEnumerable<EntityBase> AllEntities { get; }

        /// <summary>Gets the folder the import may write its files to.</summary>
        string WorkingDirectory { get; }

        void AddEntity(EntityBase entity);

        void UpdateEntity(EntityBase entity);

        void DeleteEntity(EntityBase entity);

        void ReportMessage(string message);
    }
}
