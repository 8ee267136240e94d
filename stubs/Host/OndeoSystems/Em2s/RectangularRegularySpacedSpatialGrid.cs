// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s
{
    /// <summary>A rectangular grid whose cells all have the same width and height.</summary>
    public class RectangularRegularySpacedSpatialGrid : RectangularSpatialGrid
    {
        public double HorizontalIncrement { get; set; }

        public double VerticalIncrement { get; set; }

        public override double[] GetHorizontalEdges() =>
            Enumerable.Range(0, Columns + 1).Select(i => HorizontalFirstPoint + i * HorizontalIncrement).ToArray();

        public override double[] GetVerticalEdges() =>
            Enumerable.Range(0, Rows + 1).Select(i => VerticalFirstPoint + i * VerticalIncrement).ToArray();
    }
}
