namespace BriraTra.Selnoren.Mohid.Execution
{
    using OndeoSystems.Em2s;
    using OndeoSystems.Em2s.Execution;
    using OndeoSystems.Em2s.TimeSeries;
    using OndeoSystems.Influx;
    using OndeoSystems.Influx.Hierarchies;

    /// <summary>
    /// Represents the hierarchy builder used to extend the existing hierarchy.
    /// </summary>
    public class HierarchyBuilder : IHierarchyBuilderExtender
    {
        private readonly IEntityStore store;

        /// <summary>
        /// Initializes a new instance of the <see cref="HierarchyBuilder"/> class.
        /// </summary>
        /// <param name="store">The store.</param>
        public HierarchyBuilder(IEntityStore store)
        {
            this.store = store;
        }

        /// <summary>
        /// Extends the specified hierarchy.
        /// </summary>
        /// <param name="hierarchy">The hierarchy.</param>
        public void Extend(Hierarchy hierarchy)
        {
            ValidationHelper.IsNotNull(hierarchy, null);

            // This node gets one child per MohidModel in the store.
            var mohid = new HierarchyNode(LocalizableString.FromString(MohidResources.Mohid));
            foreach (var model in this.store.GetEntities<MohidModel>())
            {
                mohid.AddChild(ConvertToDataNode(model));
            }

            // The node is attached only when at least one model exists, so no empty node appears
            // in the tree.
            if (mohid.HasChildren)
            {
                // This assumes the models node exists in the hierarchy.
                hierarchy.Find(StandardNodes.ModelsNodeId).AddChild(mohid);
            }
        }

        private HierarchyNode ConvertToDataNode(EntityBase entity)
        {
            var entityNode = new EntityHierarchyNode(entity);
            foreach (var child in this.store.GetChildren<EntityBase>(entity))
            {
                // Time series are left out of the tree. Their own children are skipped too, since
                // recursion stops here.
                if (!(child is ITimeSeriesBase))
                {
                    var node = this.ConvertToDataNode(child);
                    entityNode.AddChild(node);
                }
            }

            return entityNode;
        }
    }
}
