/*
 * Carries the settings a user can edit before launching a run by hand, as a serializable data
 * contract. The defaults offered to the user are filled in by MohidTask.GetUserRunDefaultOptions.
 * When these parameters reach a run, they replace the scheduled timing, cold-start and option
 * values.
 */
using System;
using System.Runtime.Serialization;
using OndeoSystems.Influx.Execution.TasksManagement;
namespace BriraTra.Selnoren.Mohid.Execution
{
    [DataContract(Namespace = "http://schemas.vendor.example/mohid/1.0.0")]
    public class MohidRunUserParameters : TaskUserParameters
    {
        public MohidRunUserParameters()
        {
            this.Options = new MohidRunOptions();
            this.ColdStart = ColdStartType.None;
            // These fallbacks match the 12 and 18 hour defaults of MohidRunStartInfo;
            // GetUserRunDefaultOptions replaces them with configured values.
            this.HindcastHours = 12;
            this.ForecastHours = 18;
        }
        [DataMember]
        public DateTime TimeOfForecast { get; set; }
        [DataMember]
        public ColdStartType ColdStart { get; set; }
        [DataMember]
        public int MinimalHindcastHours { get; set; }
        [DataMember]
        public int HindcastHours { get; set; }
        [DataMember]
        public int ForecastHours { get; set; }
        [DataMember]
        public bool IsLagrangianRun { get; set; }
        [DataMember]
        public MohidRunOptions Options { get; set; }
        [DataMember]
        public MohidWaterProperties DefaultWaterProperties { get; set; }
        /// <summary>
        /// Exposes the model's own forcing options next to the user's choices, so the two can be
        /// compared.
        /// </summary>
        [DataMember]
        public MohidForcingOptions OriginalForcingOptions { get; set; }
    }
}
