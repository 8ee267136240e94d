// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s
{
    /// <summary>A grid of <see cref="Rows"/> by <see cref="Columns"/> cells; rows run along Y, columns along X.</summary>
    public abstract class SpatialGrid : EntityBase
    {
        public int Rows { get; set; }

        public int Columns { get; set; }

        /// <summary>Gets or sets the type of each cell; null when not given.</summary>
        public CellTypeSpatialData CellsType { get; set; }
    }
}
