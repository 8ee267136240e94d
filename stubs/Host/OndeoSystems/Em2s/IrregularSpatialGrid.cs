// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s
{
    /// <summary>A grid given by the location of each of its points, indexed [row, column].</summary>
    public class IrregularSpatialGrid : SpatialGrid
    {
        public Location[,] Grid { get; set; }
    }
}
