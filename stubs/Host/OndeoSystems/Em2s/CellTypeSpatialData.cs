// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s
{
    /// <summary>The type of each cell of a grid, indexed [row, column].</summary>
    public class CellTypeSpatialData
    {
        private readonly SpatialCellType[,] cells;

        public CellTypeSpatialData(int rows, int columns)
        {
            cells = new SpatialCellType[rows, columns];
        }

        public SpatialCellType this[int row, int column]
        {
            get => cells[row, column];
            set => cells[row, column] = value;
        }
    }
}
