/*
 * Declares the shared contracts for a Mohid model integration: serializable enums for model,
 * result and variable kinds, interfaces that expose Eulerian and Lagrangian discharges with their
 * run configurations, a factory-created HDF5 reader and writer pair, discharge and
 * boundary-condition codes, an import service, start-up options and a time series writer. Only
 * contracts appear here, with no behaviour. The serializable enums all share one data contract
 * namespace, so a value written by one component reads back in another only while that namespace
 * and the member names stay the same.
 */
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.TimeSeries;
using OndeoSystems.Influx.Configuration;
using OndeoSystems.Influx.Execution;
using OndeoSystems.Influx.Spatial;
using   BriraTra.Selnoren.Mohid.Configuration;
using BriraTra.Selnoren.Mohid.Execution;
using   BriraTra.Selnoren.Mohid.Hdf;
using BriraTra.Selnoren.Mohid.Project;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

#pragma warning disable CS1591

namespace BriraTra.Selnoren.Mohid
{
    /// <summary>
    /// EnumMember sets no Value, so each member is serialized by its name. Renaming a member breaks
    /// previously serialized data, and reordering members changes only their integer values.
    /// </summary>
    [DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
    public enum MohidModelType
    {
        [EnumMember]
        Eulerian,

        [EnumMember]
        EmbeddedLagrangian,

        [EnumMember]
        StandaloneLagrangian,
    }

    [DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
    public enum MohidResultType
    {
        [EnumMember]
        Eulerian,

        [EnumMember]
        Lagrangian,
    }

    [DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
    public enum MohidVariableType
    {
        [EnumMember]
        Salinity,

        [EnumMember]
        Temperature,

        [EnumMember]
        CohesiveSediments,

        [EnumMember]
        FecalColiforms,

        [EnumMember]
        EscherichiaColi,

        [EnumMember]
        T90FecalColiforms,

        [EnumMember]
        T90EscherichiaColi,

        [EnumMember]
        WaterLevel,

        [EnumMember]
        Velocity,

        [EnumMember]
        NumberOfParticules,

        [EnumMember]
        VerticalZ,

        [EnumMember]
        NumberOfBeachedParticules,
    }

    /// <summary>
    /// The collections are get-only, so callers add or remove discharges on the instance the model
    /// returns. They cannot assign a new collection.
    /// </summary>
    public interface IMohidModelEulerian
    {
        Collection<MohidEulerianDischarge> EulerianDischarges { get; }

        Collection<MohidBypassDischarge> BypassDischarges { get; }

        MohidRunConfiguration EulerianRunConfiguration { get; }
    }

    public interface IMohidModelLagrangian
    {
        Collection<MohidLagrangianDischarge> LagrangianDischarges { get; }

        MohidRunConfiguration LagrangianRunConfiguration { get; }

        bool IsEmbeddedLagragian { get; }
    }
}

namespace BriraTra.Selnoren.Mohid.Hdf
{
    /// <summary>
    /// Both products extend IDisposable, so whoever calls the factory owns the returned reader or
    /// writer and must dispose it to release the file behind fileName.
    /// </summary>
    public interface IHdfFactory
    {
        IMohidHdf5Writer CreateModidHdfWriter(string fileName);
        IMohidHdf5Reader CreateModidHdfReader(string fileName);
    }
    public interface IMohidHdf5Reader : IDisposable
    {
        /// <summary>
        /// Times.
        /// </summary>
        DateTime[] Times { get; }

        /// <summary>
        /// Available DataSets.
        /// </summary>
        HdfDataSetInfo[] DataSets { get; }

        /// <summary>
        /// Get 1D float values.
        /// </summary>
        float[] GetFloat1DValues(HdfDataSetInfo dataSet);

        /// <summary>
        /// Get 2D float values.
        /// </summary>
        float[,] GetFloat2DValues(HdfDataSetInfo dataSet);

        /// <summary>
        /// Get 3D float values.
        /// </summary>
        float[,,] GetFloat3DValues(HdfDataSetInfo dataSet);

        /// <summary>
        /// Get 3D Int values.
        /// </summary>
        int[,,] GetInt3DValues(HdfDataSetInfo dataSet);

        /// <summary>
        /// Returns one sample per stored time for the named variable. The flag selects whether the
        /// reader's validity mask is applied to the values.
        /// </summary>
        DataSample<SpatialField>[] GetSpatialDataSamples(string variableName, bool useValidityMask);

        public DataSample<SpatialField>[] GetVerticalNodeDepths();

        /// <summary>
        /// Builds 2D vector samples by pairing two scalar variables, the first read as the X
        /// component and the second as the Y component.
        /// </summary>
        DataSample<SpatialVector2DField>[] GetVectorDataSamples(string variableX, string variableY);
    }

    /// <summary>
    /// NullReplaceValue is settable, so it can be changed between appends. It is the value that
    /// stands for missing data in the written file.
    /// </summary>
    public interface IMohidHdf5Writer : IDisposable
    {
        /// <summary>
        /// Null replace value.
        /// </summary>
        float NullReplaceValue { get; set; }

        /// <summary>
        /// Append Times.
        /// </summary>
        void AppendTimes(System.DateTime[] times);

        /// <summary>
        /// Append grid.
        /// </summary>
        void AppendGrid(RectangularSpatialGrid grid);

        /// <summary>
        /// Append constant bathymetry.
        /// </summary>
        void AppendConstantBathymetry(double constantValue);

        /// <summary>
        /// Append bathymetry.
        /// </summary>
        void AppendBathymetry(double[,] bathymetry);

        /// <summary>
        /// Append result.
        /// </summary>
        void AppendResult(string dataSetName, DataSample<SpatialField>[] dataSamples);
 
        /// <summary>
        /// Append result vector data.
        /// </summary>
        void AppendResult(string dataSetName, DataSample<SpatialVector2DField>[] dataSamples);

        /// <summary>
        /// Append Vertical Node Depths.
        /// </summary>
        void AppendVerticalNodeDepths(DataSample<SpatialField>[] dataSamples);
    }
}

namespace BriraTra.Selnoren.Mohid.Project
{
    /// <summary>
    /// The values are explicit and not contiguous, so a cast to int gives 1, 2 or 5, not 0, 1 or 2.
    /// Serialization still uses the member names.
    /// </summary>
    [DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
    public enum MohidDischargeLevel
    {
        [EnumMember]
        Bottom = 1,

        [EnumMember]
        Top = 2,

        [EnumMember]
        Uniform = 5
    }

    /// <summary>
    /// Each member carries a fixed integer code and 7 is skipped, so casts rely on these exact
    /// numbers. This enum has no data contract attributes.
    /// </summary>
    public enum MohidPropertyBoundaryCondition
    {
        MassConservation = 1,
        ImposedValue = 2,
        VerticalDiffusion = 3,
        NullGradient = 4,
        SubModel = 5,
        Orlansky = 6,
        CyclicBoundary = 8
    }
}

namespace BriraTra.Selnoren.Mohid.Configuration
{
    /// <summary>
    /// Adds to the base import service an update that applies raw file bytes to an existing entity,
    /// identified by entityTargetId, within the given import context.
    /// </summary>
    public interface IMohidImportService : IImportService
    {
        void Update(IConfigurationImportContext context, Guid entityTargetId, byte[] fileContent);
    }
}

namespace BriraTra.Selnoren.Mohid.Execution
{
    public enum MohidEulerianBestFilesType
    {
        Hydrodynamic,
        WaterProperties
    }

    /// <summary>
    /// nameof keeps the contract name equal to the type name. The display-name attributes key their
    /// resource lookups on member names, so renaming a member also changes the text it looks up in
    /// ExecutionResources.
    /// </summary>
    [DataContract(Name = nameof(ColdStartType), Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
    [LocalizableDisplayName(typeof(ExecutionResources), nameof(ColdStartType))]
    public enum ColdStartType
    {
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ExecutionResources), nameof(ColdStartType.None))]
        None,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ExecutionResources), nameof(ColdStartType.AllDomains))]
        AllDomains,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ExecutionResources), nameof(ColdStartType.FatherOnly))]
        FatherOnly,

        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ExecutionResources), nameof(ColdStartType.ChildrenOnly))]
        ChildrenOnly
    }

    public enum MohidHotStartupFileType
    {
        Hydrodynamic,
        WaterProperties,
        Turbulence,
        Lagrangian,
        Litter
    }

    /// <summary>
    /// File names are looked up by source object. ContainsTimeSeriesFileNameBySource lets a caller
    /// check whether a source has a name before asking for it.
    /// </summary>
    public interface ITimeSeriesWriter
    {
        string GetTimeSeriesFileNameBySource(object source);

        bool ContainsTimeSeriesFileNameBySource(object source);

        void WriteTimeSeries(IModelExecutionRepository modelExecutionRepository);
    }
}

#pragma warning restore CS1591
