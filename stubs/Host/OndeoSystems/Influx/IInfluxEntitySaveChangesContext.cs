// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx
{
    /// <summary>What an entity sees of the store while it is saved.</summary>
    public interface IInfluxEntitySaveChangesContext
    {
        IEntityRepository Repository { get; }

        IEnumerable<T> GetEntities<T>();

        /// <summary>Returns the entities of type <typeparamref name="T"/> whose parent has the identifier.</summary>
        IEnumerable<T> GetChildren<T>(Guid parentId);
    }
}
