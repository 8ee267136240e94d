// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.TimeSeries
{
    /// <summary>One vector per grid cell, indexed [row, column]; null where there is no value.</summary>
    public class SpatialVector2DField
    {
        public SpatialVector2DField(SpatialGrid grid, Vector2D?[,] values)
        {
            Grid = grid;
            Values = values;
        }

        public SpatialGrid Grid { get; }

        public Vector2D?[,] Values { get; }
    }
}
