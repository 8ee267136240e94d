// Plain stand-in of the forecasting platform.
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;

namespace OndeoSystems.Influx.Entities
{
    /// <summary>A vector given as a default value or by the time series in <see cref="Inputs"/>.</summary>
    [DataContract]
    public class ModelMixedInputVector2D : ModelMixedInput<Vector2D, SpatialVector2DField>
    {
        public Collection<ModelMixedInputTimeSeries> Inputs { get; set; } = [];

        [DataMember]
        public bool UseDefaultvalue { get; set; }

        [DataMember]
        public TimeSpan HoldTime { get; set; }

        [DataMember]
        public ModelInputInterpolation InterpolationType { get; set; }

        [DataMember]
        public ModelInputAggregation Aggregation { get; set; }

        [DataMember]
        public bool ReplaceGridNullValuesByDefaultValue { get; set; }

        /// <summary>True when a time series other than a spatial one is given.</summary>
        public bool UseScalarTimeSeries => Inputs.Any(i => i.TimeSeries is not SpatialVector2DTimeSeries);

        /// <summary>True when a spatial time series is given.</summary>
        public bool UseSpatialTimeSeries => Inputs.Any(i => i.TimeSeries is SpatialVector2DTimeSeries);

        /// <summary>Returns the grid of the first spatial time series given; null when none.</summary>
        public SpatialGrid GetSpatialGrid() =>
            Inputs.Select(i => i.TimeSeries).OfType<SpatialVector2DTimeSeries>().FirstOrDefault()?.SpatialGrid;

        /// <summary>
        /// Samples the vector series given over the query's window; the default value when none is
        /// given, and where they have no value when <see cref="UseDefaultvalue"/>.
        /// </summary>
        public DataSample<Vector2D>[] GetScalarDataSamples(ModelInputDataQuery query) =>
            ModelInputSampling.Sample(Inputs, DefaultValue, UseDefaultvalue, query);

        /// <summary>As <see cref="GetScalarDataSamples(ModelInputDataQuery)"/>; the name is for messages.</summary>
        public DataSample<Vector2D>[] GetScalarDataSamples(ModelInputDataQuery query, string name) => GetScalarDataSamples(query);

        /// <summary>
        /// Samples the spatial series given over the query's window, cells without a value taking
        /// the default value when <see cref="ReplaceGridNullValuesByDefaultValue"/>; none when no
        /// spatial series is given.
        /// </summary>
        public DataSample<SpatialVector2DField>[] GetSpatialDataSamples(ModelInputDataQuery query) =>
            ModelInputSampling.SampleSpatial<SpatialVector2DField, Vector2D>(Inputs, DefaultValue, ReplaceGridNullValuesByDefaultValue, query,
                                                                            f => f.Values, (f, values) => new SpatialVector2DField(f.Grid, values));
    }
}
