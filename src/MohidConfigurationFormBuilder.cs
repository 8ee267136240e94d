/*
 * Registers form metadata for the model configuration types so that a form shows only the members
 * chosen here and lets users edit only some of them. Configure is the single entry point: it
 * checks the metadata service and then makes one ForType call per configured type, in sequence.
 * Each ForType call starts from AllFieldsBehavior.Hide, so any member not listed stays off the
 * form. Nested types such as inputs, discharges and run settings get their own registrations,
 * which govern how they are shown inside the parent models.
 */
using OndeoSystems.Em2s;

using Suez.Em2s.Configuration.Services;

using System.Diagnostics.CodeAnalysis;

namespace BriraTra.Selnoren.Mohid;

/// <summary>
/// Code coverage tools leave this class out of their measurements.
/// </summary>
[ExcludeFromCodeCoverage]
public class MohidConfigurationFormBuilder : IFormMetadataBuilder
{
    /// <summary>
    /// A property added to any type below stays hidden on the form until a matching Show or
    /// ShowReadOnly line is added, because every registration starts with all fields hidden.
    /// </summary>
    public void Configure(IFormMetadataService metadataService)
    {
        // The argument is checked before the service is used by any ForType call.
        ValidationHelper.IsNotNull(metadataService);

        // Main model entities
        metadataService.ForType<MohidModelEulerian>(AllFieldsBehavior.Hide)
            .Show(e => e.HindcastOffsetHours)
            .Show(e => e.KeepEulerianExecutionAliveOnShutdown)
            .Show(e => e.RunHistoryRetentionDays)
            .Show(e => e.Hydrodynamic)
            .Show(e => e.WaterProperties)
            .Show(e => e.EulerianRunConfiguration)
            .Show(e => e.ModelComputeDependency)
            .Show(e => e.LagrangianRunConfiguration)
            .Show(e => e.ForcingOptions)
            .Show(e => e.OffshoreInputs)
            .Show(e => e.Inputs)
            .Show(e => e.EulerianDischargesCollection)
            .Show(e => e.BypassDischargesCollection)
            .Show(e => e.LagrangianDischargesCollection)
            .Show(e => e.MiscsInputsCollection)
            .Show(e => e.Outputs);

        // Compared with the Eulerian registration, this one omits the shutdown keep-alive flag,
        // the Eulerian run configuration, the offshore inputs and the Eulerian and bypass
        // discharge collections, and it adds LangragianEulerianInputs.
        metadataService.ForType<MohidModelLagrangian>(AllFieldsBehavior.Hide)
            .Show(e => e.HindcastOffsetHours)
            .Show(e => e.RunHistoryRetentionDays)
            .Show(e => e.Hydrodynamic)
            .Show(e => e.WaterProperties)
            .Show(e => e.ModelComputeDependency)
            .Show(e => e.LagrangianRunConfiguration)
            .Show(e => e.LangragianEulerianInputs)
            .Show(e => e.ForcingOptions)
            .Show(e => e.Inputs)
            .Show(e => e.LagrangianDischargesCollection)
            .Show(e => e.MiscsInputsCollection)
            .Show(e => e.Outputs);

        // Every member is registered with ShowReadOnly, so a domain's name, path, parent, grid and
        // support information are visible on the form but cannot be edited there.
        metadataService.ForType<MohidDomain>(AllFieldsBehavior.Hide)
            .ShowReadOnly(e => e.Name)
            .ShowReadOnly(e => e.RelativePath)
            .ShowReadOnly(e => e.Parent)
            .ShowReadOnly(e => e.Grid)
            .ShowReadOnly(e => e.IsLagrangianSupported)
            .ShowReadOnly(e => e.EulerianInfo)
            .ShowReadOnly(e => e.LagrangianInfo);

        // This registration applies wherever a MohidRunConfiguration is shown; it exposes the
        // scheduling, forecast, spin-up and timeout settings.
        metadataService.ForType<MohidRunConfiguration>(AllFieldsBehavior.Hide)
            .Show(e => e.InfluxScheduler)
            .Show(e => e.ContiniousSchedule)
            .Show(e => e.ForecastHours)
            .Show(e => e.SpinupPeriodHours)
            .Show(e => e.EnableTimeOut)
            .Show(e => e.TimeoutRatio);

        // Only the output and restart intervals and the time series setting are shown for outputs.
        metadataService.ForType<MohidOutputs>(AllFieldsBehavior.Hide)
            .Show(e => e.OutputInterval)
            .Show(e => e.RestartFilesInterval)
            .Show(e => e.TimeSeriesOutputInterval)
            .Show(e => e.TimeSeries);

        // Only the four save flags are shown.
        metadataService.ForType<MohidHydrodynamic>(AllFieldsBehavior.Hide)
            .Show(e => e.SaveVelocity)
            .Show(e => e.SaveWaterLevel)
            .Show(e => e.SaveVerticalZ)
            .Show(e => e.SaveNumberOfParticles);

        // The offshore inputs form shows water level, both velocity components, salinity and
        // temperature.
        metadataService.ForType<MohidOffshoreInputs>(AllFieldsBehavior.Hide)
            .Show(e => e.WaterLevel)
            .Show(e => e.WaterVelocityU)
            .Show(e => e.WaterVelocityV)
            .Show(e => e.Salinity)
            .Show(e => e.Temperature);

        metadataService.ForType<MohidInputs>(AllFieldsBehavior.Hide)
            .Show(e => e.WindVelocity)
            .Show(e => e.WaveHeight)
            .Show(e => e.WavePeriod)
            .Show(e => e.WaveDirection)
            .Show(e => e.WaveRadiationStresses)
            .Show(e => e.SolarRadiation)
            .Show(e => e.CloudCover)
            .Show(e => e.RelativeHumidity)
            .Show(e => e.AirTemperature);

        metadataService.ForType<MohidForcingOptions>(AllFieldsBehavior.Hide)
            .Show(e => e.Offshore)
            .Show(e => e.HeatFluxes)
            .Show(e => e.Tide)
            .Show(e => e.Wind)
            .Show(e => e.Waves);

        // Offshore inputs show a default value, a data type and two kinds of time series, but none
        // of the interpolation or aggregation settings that the regular forcing inputs expose.
        metadataService.ForType<MohidOffshoreForcingInputDouble>(AllFieldsBehavior.Hide)
            .Show(e => e.DefaultValue)
            .Show(e => e.InputDataType)
            .Show(e => e.TimeSeries)
            .Show(e => e.GridNodeDepthTimeSeries);

        // The double and Vector2D forcing inputs list the same ten members in the same order, so a
        // change to one list likely needs the same change in the other.
        metadataService.ForType<MohidForcingInputDouble>(AllFieldsBehavior.Hide)
            .Show(e => e.Domain)
            .Show(e => e.DefaultValue)
            .Show(e => e.Inputs)
            .Show(e => e.EnableMohidSpatialInterpolation)
            .Show(e => e.Aggregation)
            .Show(e => e.InterpolationType)
            .Show(e => e.TimeStep)
            .Show(e => e.UseDefaultvalue)
            .Show(e => e.HoldTime)
            .Show(e => e.ReplaceGridNullValuesByDefaultValue);

        metadataService.ForType<MohidForcingInputVector2D>(AllFieldsBehavior.Hide)
            .Show(e => e.Domain)
            .Show(e => e.DefaultValue)
            .Show(e => e.Inputs)
            .Show(e => e.EnableMohidSpatialInterpolation)
            .Show(e => e.Aggregation)
            .Show(e => e.InterpolationType)
            .Show(e => e.TimeStep)
            .Show(e => e.UseDefaultvalue)
            .Show(e => e.HoldTime)
            .Show(e => e.ReplaceGridNullValuesByDefaultValue);

        // An Eulerian discharge is placed by X, Y and DischargeLevel; the Lagrangian discharge
        // below uses SurfaceEmission, Depth and DilutionTimeMinutes instead of a level.
        metadataService.ForType<MohidEulerianDischarge>(AllFieldsBehavior.Hide)
            .Show(e => e.Name)
            .Show(e => e.X)
            .Show(e => e.Y)
            .Show(e => e.DischargeLevel)
            .Show(e => e.Flow)
            .Show(e => e.EscherichiaColi)
            .Show(e => e.FecalColiforms)
            .Show(e => e.CohesiveSediments)
            .Show(e => e.Temperature)
            .Show(e => e.Salinity);

        metadataService.ForType<MohidLagrangianDischarge>(AllFieldsBehavior.Hide)
            .Show(e => e.Name)
            .Show(e => e.X)
            .Show(e => e.Y)
            .Show(e => e.SurfaceEmission)
            .Show(e => e.Depth)
            .Show(e => e.DilutionTimeMinutes)
            .Show(e => e.Flow)
            .Show(e => e.EscherichiaColi)
            .Show(e => e.FecalColiforms)
            .Show(e => e.CohesiveSediments)
            .Show(e => e.Temperature)
            .Show(e => e.Salinity);

        // The name, flow and water quality values are editable, while the bypass indices, cell
        // indices, level, side and domain are shown read-only.
        metadataService.ForType<MohidBypassDischarge>(AllFieldsBehavior.Hide)
            .Show(e => e.Name)
            .Show(e => e.Flow)
            .Show(e => e.EscherichiaColi)
            .Show(e => e.FecalColiforms)
            .Show(e => e.CohesiveSediments)
            .Show(e => e.Temperature)
            .Show(e => e.Salinity)
            .ShowReadOnly(e => e.BypassI)
            .ShowReadOnly(e => e.BypassJ)
            .ShowReadOnly(e => e.BypassK)
            .ShowReadOnly(e => e.BypassCellI)
            .ShowReadOnly(e => e.BypassCellJ)
            .ShowReadOnly(e => e.BypassCellK)
            .ShowReadOnly(e => e.BypassLevel)
            .ShowReadOnly(e => e.BypassSide)
            .ShowReadOnly(e => e.Domain);

        // VariableType is hidden, which matches the default, so the form shows only a read-only
        // Description and an editable Value.
        metadataService.ForType<MohidDischargeProperty>(AllFieldsBehavior.Hide)
            .ShowReadOnly(e => e.Description)
            .Hide(e => e.VariableType)
            .Show(e => e.Value);

        // BeginGroup gathers the three default-value members under a heading taken from
        // MohidResources.DefaultValue, and EndGroup closes the group so the chain continues on the
        // type itself. InterpolationType and Aggregation stay hidden for discharge inputs.
        metadataService.ForType<MohidDischargeInput>(AllFieldsBehavior.Hide)
            .Show(e => e.Inputs)
            .BeginGroup(MohidResources.DefaultValue)
                .Show(e => e.UseDefaultvalue)
                .Show(e => e.DefaultValue)
                .Show(e => e.HoldTime)
            .EndGroup()
            .Hide(e => e.InterpolationType)
            .Hide(e => e.Aggregation);

        metadataService.ForType<MohidDischargeInputSeries>(AllFieldsBehavior.Hide)
            .Show(e => e.TimeSeries)
            .Show(e => e.InputDataType);

        // A water property's name is read-only, while its default value and output flags can be
        // edited.
        metadataService.ForType<MohidWaterProperty>(AllFieldsBehavior.Hide)
            .ShowReadOnly(e => e.Name)
            .Show(e => e.DefaultValue)
            .Show(e => e.SaveSpatialData)
            .Show(e => e.OutputTimeSeries);

        // These settings control whether a run waits for other models, which models it waits for,
        // how long the wait lasts and whether execution continues once the delay is reached.
        metadataService.ForType<ModelComputeDependencies>(AllFieldsBehavior.Hide)
            .Show(e => e.Enable)
            .Show(e => e.Models)
            .Show(e => e.WaitingDelay)
            .Show(e => e.ContinueExecutionIfDelayReached);

        // Unlike discharge inputs, miscellaneous inputs show Aggregation and InterpolationType,
        // and their default-value group uses the same resource heading.
        metadataService.ForType<MohidMiscInput>(AllFieldsBehavior.Hide)
            .Show(e => e.Inputs)
            .Show(e => e.Aggregation)
            .Show(e => e.InterpolationType)
            .BeginGroup(MohidResources.DefaultValue)
                .Show(e => e.UseDefaultvalue)
                .Show(e => e.DefaultValue)
                .Show(e => e.HoldTime)
            .EndGroup();
    }
}
