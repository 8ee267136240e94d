// Plain stand-in of the forecasting platform.
namespace Suez.Em2s.Configuration.Services.ConfigurationTree
{
    /// <summary>The entity types allowed under an entity type in the tree.</summary>
    public class TypeHierarchy
    {
        private readonly List<Type> childTypes = [];

        public TypeHierarchy(Type entityType)
        {
            EntityType = entityType;
        }

        public Type EntityType { get; }

        public IReadOnlyList<Type> ChildTypes => childTypes;

        public TypeHierarchy AddChildInHierarchy<TChild>()
        {
            if (!childTypes.Contains(typeof(TChild)))
            {
                childTypes.Add(typeof(TChild));
            }

            return this;
        }
    }
}
