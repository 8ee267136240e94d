using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx.Entities;
using   BriraTra.Selnoren.Mohid.Configuration;
using BriraTra.Selnoren.Mohid.Execution;
using   BriraTra.Selnoren.Mohid.Hdf;
using BriraTra.Selnoren.Mohid.Project;
using System;

#pragma warning disable CS1591

namespace BriraTra.Selnoren.Mohid
{
    /// <summary>
    /// The flags below say which of the typed sample getters a consumer is expected to call.
    /// </summary>
    public interface IMohidForcingInput
    {
        MohidDomain Domain { get; }

        /// <summary>
        /// Use scalar Time series.
        /// </summary>
        bool UseScalarTimeSeries { get; }

        /// <summary>
        /// Use spatial time series.
        /// </summary>
        bool UseSpatialTimeSeries { get; }

        /// <summary>
        /// Model time step.
        /// </summary>
        TimeSpan TimeStep { get; }

        /// <summary>
        /// Enable Mohid spatial interpolation.
        /// </summary>
        bool EnableMohidSpatialInterpolation { get;  }
    }

    /// <summary>
    /// TScalar and TSpatial are the sample payload types that the two queries return.
    /// </summary>
    public interface IMohidForcingInput<TScalar, TSpatial>
    : IMohidForcingInput
    {
        DataSample<TScalar>[] GetScalarDataSamples(ModelInputDataQuery query);
        DataSample<TSpatial>[] GetSpatialDataSamples(ModelInputDataQuery query);
    }
}

namespace BriraTra.Selnoren.Mohid.Project
{
    /// <summary>
    /// Constant has the value zero, so it is the default when no input type is set.
    /// </summary>
    public enum MohidDischargeInputDataType
    {
        /// <summary>
        /// Using constant discharge value.
        /// </summary>
        Constant,

        /// <summary>
        /// Using discharge scalar timeseries.
        /// </summary>
        TimeSeries
    }
}

#pragma warning restore CS1591
