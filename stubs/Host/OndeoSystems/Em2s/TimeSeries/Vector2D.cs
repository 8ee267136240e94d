// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s.TimeSeries
{
    /// <summary>A two-component vector.</summary>
    public struct Vector2D
    {
        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }
}
