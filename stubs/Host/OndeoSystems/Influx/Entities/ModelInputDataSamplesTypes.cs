// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Influx.Entities
{
    /// <summary>Which samples of a series a model input takes.</summary>
    public enum ModelInputDataSamplesTypes
    {
        Values,
        LatestValid
    }
}
