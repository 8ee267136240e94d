// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Hierarchies
{
    /// <summary>Identifiers of the nodes the platform puts in every hierarchy.</summary>
    public static class StandardNodes
    {
        /// <summary>The node under which models are listed.</summary>
        public const string ModelsNodeId = "Models";
    }
}
