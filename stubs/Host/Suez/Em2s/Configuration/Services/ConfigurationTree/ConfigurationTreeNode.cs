// Plain stand-in of the forecasting platform.
using System.Collections.ObjectModel;

using OndeoSystems.Em2s;

namespace Suez.Em2s.Configuration.Services.ConfigurationTree
{
    /// <summary>A node of the configuration tree.</summary>
    public class ConfigurationTreeNode
    {
        public ConfigurationTreeNode(string name)
        {
            Name = name;
        }

        public Guid Id { get; } = Guid.NewGuid();

        public string Name { get; protected set; }

        public LocalizableString DisplayName { get; protected set; }

        public Collection<ConfigurationTreeNode> Children { get; } = [];
    }
}
