// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s
{
    /// <summary>A grid of rectangular cells starting at a first corner point, optionally rotated.</summary>
    public abstract class RectangularSpatialGrid : SpatialGrid
    {
        public double HorizontalFirstPoint { get; set; }

        public double VerticalFirstPoint { get; set; }

        public double AngleDegrees { get; set; }

        /// <summary>Returns the <see cref="SpatialGrid.Columns"/> + 1 corner X coordinates.</summary>
        public abstract double[] GetHorizontalEdges();

        /// <summary>Returns the <see cref="SpatialGrid.Rows"/> + 1 corner Y coordinates.</summary>
        public abstract double[] GetVerticalEdges();
    }
}
