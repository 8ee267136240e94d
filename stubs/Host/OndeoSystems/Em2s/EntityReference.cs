// Plain stand-in of the forecasting platform.
using System.Runtime.Serialization;

namespace OndeoSystems.Em2s
{
    /// <summary>Reference to an entity, stored by its identifier.</summary>
    [DataContract]
    public class EntityReference<T>
        where T : EntityBase
    {
        private T instance;

        /// <summary>Gets or sets the identifier of the entity; null when nothing is referenced.</summary>
        [DataMember]
        public Guid? Id { get; set; }

        /// <summary>Gets or sets the entity; setting it also sets <see cref="Id"/>.</summary>
        public T Instance
        {
            get => instance;
            set
            {
                instance = value;
                Id = value?.Id;
            }
        }
    }
}
