// Plain stand-in of the forecasting platform.
using System.Runtime.Serialization;

using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;

namespace OndeoSystems.Influx.Entities
{
    /// <summary>A number given as a default value or by scalar or spatial time series.</summary>
    [DataContract]
    public abstract class ModelMixedInputDoubleBase : ModelMixedInput<double, SpatialField>
    {
        [DataMember]
        public bool UseDefaultvalue { get; set; }

        [DataMember]
        public TimeSpan HoldTime { get; set; }

        [DataMember]
        public ModelInputInterpolation InterpolationType { get; set; }

        [DataMember]
        public ModelInputAggregation Aggregation { get; set; }

        /// <summary>True when a time series other than a spatial one is given.</summary>
        public bool UseScalarTimeSeries => InputCollection.Any(i => i.TimeSeries is not SpatialTimeSeries);

        /// <summary>True when a spatial time series is given.</summary>
        public bool UseSpatialTimeSeries => InputCollection.Any(i => i.TimeSeries is SpatialTimeSeries);

        protected abstract IEnumerable<ModelMixedInputTimeSeries> InputCollection { get; }

        protected abstract bool ReplaceGridNullValuesByDefault { get; }

        /// <summary>Returns the grid of the first spatial time series given; null when none.</summary>
        public SpatialGrid GetSpatialGrid() =>
            InputCollection.Select(i => i.TimeSeries).OfType<SpatialTimeSeries>().FirstOrDefault()?.SpatialGrid;

        /// <summary>
        /// Samples the scalar series given over the query's window; the default value when none is
        /// given, and where they have no value when <see cref="UseDefaultvalue"/>.
        /// </summary>
        public DataSample<double>[] GetScalarDataSamples(ModelInputDataQuery query) =>
            ModelInputSampling.Sample(InputCollection, DefaultValue, UseDefaultvalue, query);

        /// <summary>As <see cref="GetScalarDataSamples(ModelInputDataQuery)"/>; the name is for messages.</summary>
        public DataSample<double>[] GetScalarDataSamples(ModelInputDataQuery query, string name) => GetScalarDataSamples(query);

        /// <summary>
        /// Samples the spatial series given over the query's window, cells without a value taking
        /// the default value when <see cref="ReplaceGridNullValuesByDefault"/>; none when no spatial
        /// series is given.
        /// </summary>
        public DataSample<SpatialField>[] GetSpatialDataSamples(ModelInputDataQuery query) =>
            ModelInputSampling.SampleSpatial<SpatialField, double>(InputCollection, DefaultValue, ReplaceGridNullValuesByDefault, query,
                                                                  f => f.Values, (f, values) => new SpatialField(f.Grid, values));
    }
}
