// Plain stand-in of the forecasting platform.
using System.Runtime.Serialization;

namespace OndeoSystems.Em2s
{
    /// <summary>Base of every stored entity: an identifier, a name and the entity it sits under.</summary>
    [DataContract]
    public abstract class EntityBase
    {
        [DataMember]
        public Guid Id { get; set; } = Guid.NewGuid();

        [DataMember]
        public string Name { get; set; }

        /// <summary>Gets or sets the entity this one sits under; null at the top.</summary>
        public EntityBase Parent { get; set; }

        public override string ToString() => Name;
    }
}
