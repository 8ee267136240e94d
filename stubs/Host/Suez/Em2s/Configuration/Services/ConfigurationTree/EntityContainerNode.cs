// Plain stand-in of the forecasting platform.
using OndeoSystems.Em2s;

namespace Suez.Em2s.Configuration.Services.ConfigurationTree
{
    /// <summary>A tree node that lists the entities of a type; built fluently from <see cref="Create{T}"/>.</summary>
    public class EntityContainerNode : ConfigurationTreeNode
    {
        private EntityContainerNode(Type entityType)
            : base(entityType.Name)
        {
            EntityType = entityType;
        }

        public Type EntityType { get; }

        public static EntityContainerNode Create<T>() => new(typeof(T));

        /// <summary>Whether the entities are shown in their hierarchy is not kept by this stand-in.</summary>
        public EntityContainerNode WithHierarchicalMode(bool hierarchicalMode) => this;

        public EntityContainerNode WithDisplayName(LocalizableString displayName)
        {
            DisplayName = displayName;
            return this;
        }

        public EntityContainerNode WithName(string name)
        {
            Name = name;
            return this;
        }

        public EntityContainerNode Build() => this;
    }
}
