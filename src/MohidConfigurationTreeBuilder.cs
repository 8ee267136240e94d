/*
 * Registers how Mohid models appear in the configurator tree. A non-hierarchical container node
 * for MohidModel entities is built and attached under the existing Models node. Then the child
 * types allowed beneath a MohidModel and beneath a MohidDomain are declared. The Models node must
 * already exist in the tree service, since its Id is used as the parent of the new node.
 */
using System.Diagnostics.CodeAnalysis;

using JetBrains.Annotations;

using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Configuration;
using OndeoSystems.Influx.Entities;
using OndeoSystems.Influx.Model;

using Suez.Em2s.Configuration.Services;
using Suez.Em2s.Configuration.Services.ConfigurationTree;

namespace BriraTra.Selnoren.Mohid
{
    /// <summary>
    /// <see cref="MohidConfigurationTreeBuilder"/> definit l'arbre de configuration pour le module Mohid.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MohidConfigurationTreeBuilder : IConfigurationTreeServiceBuilder
    {
        /// <inheritdoc />
        public void Configure(IConfigurationTreeService treeService)
        {
            // Check arguments.
            ValidationHelper.IsNotNull(treeService, null);

            // Get "Models" node.
            var modelsNode = treeService.GetModelsNode();

            // Create "Mohid models" conatiner node
            var rootNode = EntityContainerNode.Create<MohidModel>()
                .WithHierarchicalMode(false)
                .WithDisplayName(LocalizableString.FromResource(() => MohidResources.LabelMohidModel))
                .WithName(MohidResources.LabelMohidModel)
                .Build();

            // Add to "Models" node as a child.
            treeService.AddNode(rootNode, modelsNode.Id);

            // Register folder in hierarchy
            treeService.HierarchyForType<MohidModel>()
                .AddChildInHierarchy<Folder>()
                .AddChildInHierarchy<Station>()
                .AddChildInHierarchy<MonitoringStation>()
                .AddChildInHierarchy<MohidDomain>()
                .AddChildInHierarchy<TimeSeriesBase>();

            // MohidDomain may contain further MohidDomain entities as well as time series, so
            // domains can nest to any depth beneath a model.
            treeService.HierarchyForType<MohidDomain>()
                .AddChildInHierarchy<MohidDomain>()
                .AddChildInHierarchy<TimeSeriesBase>();
        }
    }
}
