// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.Execution
{
    /// <summary>Read access to the stored entities.</summary>
    public interface IEntityStore
    {
        IEnumerable<EntityBase> Entities { get; }

        IEnumerable<T> GetEntities<T>();

        /// <summary>Returns the entities of type <typeparamref name="T"/> directly under the parent.</summary>
        IEnumerable<T> GetChildren<T>(EntityBase parent);
    }
}
