// Plain stand-in of the forecasting platform.
using System.Runtime.Serialization;

using OndeoSystems.Em2s;

namespace OndeoSystems.Influx
{
    /// <summary>Base of the entities the platform saves.</summary>
    [DataContract]
    public abstract class InfluxEntity : EntityBase
    {
        /// <summary>Called by the platform when the entity is saved; runs <see cref="OnSaveInfluxEntity"/>.</summary>
        public void SaveInfluxEntity(IInfluxEntitySaveChangesContext context) => OnSaveInfluxEntity(context);

        /// <summary>Lets the entity add, update or delete other entities while it is saved.</summary>
        protected virtual void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
        }
    }
}
