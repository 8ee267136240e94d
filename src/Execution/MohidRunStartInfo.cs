/*
 * Holds what one run needs: the model, a read-only snapshot of its domains, the model type, the
 * time window, and the forcing, discharge and hot-start choices. The run window is derived rather
 * than stored. It spans from TimeOfForecast minus Hindcast to TimeOfForecast plus Forecast. Each
 * Force flag is true only when both the model's forcing options and the user's forcing options
 * enable it. The cold-start setting decides, per domain, whether hot-start files from an earlier
 * run are used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
namespace BriraTra.Selnoren.Mohid.Execution
{
    public class MohidRunStartInfo
    {
        public ReadOnlyCollection<MohidDomain> Domains { get; private set; }
        public MohidModel Model { get; private set; }
        public MohidRunStartInfo(MohidModel model, IEnumerable<MohidDomain> domains, MohidModelType modelType)
        {
            this.Model = model;
            // The domains are copied into a new list before wrapping, so later changes to the
            // caller's sequence do not reach this object.
            this.Domains = new ReadOnlyCollection<MohidDomain>(domains.ToList());
            this.ModelType = modelType;
            this.Options = new MohidRunOptions();
            // Defaults of 12 hours back and 18 hours ahead apply until a caller overrides them in
            // an object initializer.
            this.Hindcast = TimeSpan.FromHours(12);
            this.Forecast = TimeSpan.FromHours(18);
            this.ManualDischarges = new Collection<UserDischarge>();
            this.ConfiguredDischarges = new Collection<MohidDischarge>();
            this.IsManualExecution = false;
        }
        [DataMember]
        public DateTime TimeOfForecast { get; set; }
        public ColdStartType ColdStart { get; set; }
        public TimeSpan Hindcast { get; set; }
        public TimeSpan Forecast { get; set; }
        public string RunDirectory { get; set; }
        public MohidModelType ModelType { get; private set; }
        /// <summary>
        /// Any model type other than Eulerian counts as Lagrangian, so the two flags are always
        /// opposite.
        /// </summary>
        public bool IsLagrangianRun
        {
            get
            {
                return !this.IsEulerianRun;
            }
        }
        public bool IsEulerianRun
        {
            get
            {
                return ModelType == MohidModelType.Eulerian;
            }
        }
        public MohidHotStartupFiles HotStartupFiles { get; set; }
        public MohidEulerianBestFiles EulerianBestFiles { get; set; }
        public bool IsManualExecution { get; set; }
        /// <summary>
        /// Example: TimeOfForecast 12:00 with the default 12 hour hindcast gives a start of 00:00
        /// the same day.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                return this.TimeOfForecast - this.Hindcast;
            }
        }
        /// <summary>
        /// Example: TimeOfForecast 12:00 with the default 18 hour forecast gives an end of 06:00
        /// the next day.
        /// </summary>
        public DateTime EndTime
        {
            get
            {
                return this.TimeOfForecast + this.Forecast;
            }
        }
        /// <summary>
        /// Custom user options.
        /// </summary>
        public MohidRunOptions Options { get; set; }
        public Collection<UserDischarge> ManualDischarges { get; set; }
        public Collection<MohidDischarge> ConfiguredDischarges { get; set; }
        public bool ForceTide
        {
            get
            {
                // The model's setting acts as a ceiling, so a user can switch a forcing off but
                // not on; Options and its UserForcingOptions must be non-null here.
                return this.Model.ForcingOptions.Tide && this.Options.UserForcingOptions.Tide;
            }
        }
        public bool ForceWind
        {
            get
            {
                return this.Model.ForcingOptions.Wind && this.Options.UserForcingOptions.Wind;
            }
        }
        public bool ForceWaves
        {
            get
            {
                return this.Model.ForcingOptions.Waves && this.Options.UserForcingOptions.Waves;
            }
        }
        public bool ForceHeatFluxes
        {
            get
            {
                return this.Model.ForcingOptions.HeatFluxes && this.Options.UserForcingOptions.HeatFluxes;
            }
        }
        public bool ForceOffshore
        {
            get
            {
                return this.Model.ForcingOptions.Offshore && this.Options.UserForcingOptions.Offshore;
            }
        }
        public bool UseHotStartupFiles
        {
            get
            {
                // A full cold start ignores any loaded files; otherwise hot start is used only if
                // files were actually loaded from a previous run.
                if (ColdStart == ColdStartType.AllDomains)
                    return false;
                else
                    return HotStartupFiles != null;
            }
        }
        /// <summary>
        /// isRootDomain selects the answer for ChildrenOnly, where the root domain keeps its hot
        /// start and the nested domains start cold.
        /// </summary>
        public bool UsesHotStart(bool isRootDomain)
        {
            switch (this.ColdStart)
            {
                case ColdStartType.None:
                    return true;
                case ColdStartType.AllDomains:
                case ColdStartType.FatherOnly:
                    return false;
                case ColdStartType.ChildrenOnly:
                    if (isRootDomain)
                        return true;
                    else
                        return false;
                default:
                    // Any cold-start value not listed above throws, so a new enum member must be
                    // added here.
                    throw new NotSupportedException();
            }
        }
    }
}
