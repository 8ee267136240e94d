// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.Execution
{
    /// <summary>A node of the navigation hierarchy; it keeps its children in the order added.</summary>
    public class HierarchyNode
    {
        private readonly List<HierarchyNode> children = [];

        public HierarchyNode(LocalizableString name)
        {
            Name = name;
        }

        /// <summary>Gets or sets the identifier <see cref="Hierarchy.Find"/> looks for; null when none.</summary>
        public string Id { get; set; }

        public LocalizableString Name { get; }

        public IReadOnlyList<HierarchyNode> Children => children;

        public bool HasChildren => children.Count > 0;

        public void AddChild(HierarchyNode child) => children.Add(child);
    }
}
