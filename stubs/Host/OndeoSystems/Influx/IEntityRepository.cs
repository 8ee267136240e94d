// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s;

namespace OndeoSystems.Influx
{
    /// <summary>Adds, updates and deletes entities.</summary>
    public interface IEntityRepository
    {
        void Add(EntityBase entity);

        void Update(EntityBase entity);

        void Delete(EntityBase entity);
    }
}
