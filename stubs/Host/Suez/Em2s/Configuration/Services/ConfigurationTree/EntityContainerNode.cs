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

        /// <summary>Gets whether the entities are shown in their hierarchy rather than as a flat list.</summary>
        public bool HierarchicalMode { get; private set; }

        public static EntityContainerNode Create<T>() => new(typeof(T));

        public EntityContainerNode WithHierarchicalMode(bool hierarchicalMode)
        {
            HierarchicalMode = hierarchicalMode;
            return this;
        }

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
