// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s
{
    /// <summary>Type of a grid cell.</summary>
    public enum SpatialCellType
    {
        NotValid,
        Active
    }
}
