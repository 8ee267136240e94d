// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.TimeSeries
{
    /// <summary>One value per grid cell, indexed [row, column]; null where there is no value.</summary>
    public class SpatialField
    {
        public SpatialField(SpatialGrid grid, double?[,] values)
        {
            Grid = grid;
            Values = values;
        }

        public SpatialGrid Grid { get; }

        public double?[,] Values { get; }
    }
}
