// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.Execution
{
    /// <summary>A hierarchy node that stands for an entity and is named by it.</summary>
    public class EntityHierarchyNode : HierarchyNode
    {
        public EntityHierarchyNode(EntityBase entity)
            : base(LocalizableString.FromString(entity.Name))
        {
            Entity = entity;
        }

        public EntityBase Entity { get; }
    }
}
