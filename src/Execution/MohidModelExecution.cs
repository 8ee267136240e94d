/*
 * Records one Mohid model run on top of the base execution record: whether it is Lagrangian or
 * Eulerian, and the machine and job identifier of the remote process. RunDirectory places each run
 * under the model's directory, in a Lagrangian or Eulerian folder named by the Id padded to eight
 * digits. For example, Eulerian run Id 42 maps to "<model dir>/Eulerian/00000042". The three extra
 * properties round-trip through the XML extra-information hooks. SaveRunInformation and
 * SaveMohidLog write their text files into that same run directory.
 */
using System;
using System.IO;
using System.Xml.Linq;
using OndeoSystems.Influx;
using OndeoSystems.Influx.Execution;

namespace BriraTra.Selnoren.Mohid.Execution
{
    /// <summary>Execution of a Mohid model</summary>
    [System.Diagnostics.DebuggerDisplay("{ForecastTime} {Hindcast} {Forecast}")]
    public class MohidModelExecution : ModelExecution<MohidModel>
    {
        /// <summary>
        /// Passed to the base constructor, which gives it its meaning.
        /// </summary>
        private const string DirectoryName = "Mohid";

        /// <summary>
        /// File name of the plain-text report written by SaveRunInformation into the run directory.
        /// </summary>
        private const string RunInformation = "RunInformation.txt";
        /// <summary>
        /// File name that receives the remote process output passed to SaveMohidLog.
        /// </summary>
        private const string MohidLog = "Mohid.log";

        /// <summary>Initializes a new instance of the <see cref="MohidModelExecution"/> class.</summary>
        public MohidModelExecution() : base(MohidModelExecution.DirectoryName) =>
            this.IsLagrangianRun = false;

        /// <summary>Gets a value indicating whether this instance is lagrangian run.</summary>
        public bool IsLagrangianRun { get; set; }

        /// <summary>Job identifier in the execution machine</summary>
        public int JobIdentifier { get; set; }

        /// <summary>Machine name where this execution ran</summary>
        public string ExecutionMachine { get; set; }

        /// <summary>Gets the run directory.</summary>
        public override string RunDirectory => Path.Combine(
                                                               MohidEnvironment.GetModelDirectory(
                                                                                                  this.Model.Name),
                                                               this.IsLagrangianRun
                                                                   ? "Lagrangian"
                                                                   : "Eulerian",
                                                               string.Format("{0:00000000}",
                                                                             this.Id));

        /// <summary>
        /// Serializes the extra information to xml.
        /// </summary>
        /// <param name="element">The element.</param>
        public override void SerializeExtraInformation(XElement element)
        {
            // The base attributes are written first, so the element carries them alongside the
            // three attributes added here.
            base.SerializeExtraInformation(element);

            // The attribute names here must match the ones read back in
            // DeserializeExtraInformation.
            element.AddAttribute("IsLagrangianRun", this.IsLagrangianRun);
            element.AddAttribute("ExecutionMachine", this.ExecutionMachine);
            element.AddAttribute("JobIdentifier", this.JobIdentifier);
        }

        /// <summary>
        /// Deserializes the extra information from xml.
        /// </summary>
        /// <param name="element">The element.</param>
        public override void DeserializeExtraInformation(XElement element)
        {
            base.DeserializeExtraInformation(element);

            // The explicit XAttribute casts to bool and int throw ArgumentNullException when the
            // attribute is absent, while the string cast yields null. So an element lacking
            // IsLagrangianRun or JobIdentifier cannot be read, but a missing ExecutionMachine just
            // stays null.
            this.IsLagrangianRun = (bool) element.Attribute("IsLagrangianRun");
            this.ExecutionMachine = (string) element.Attribute("ExecutionMachine");
            this.JobIdentifier = (int) element.Attribute("JobIdentifier");
        }

        /// <summary>Saves the run information in a report file.</summary>
        public void SaveRunInformation()
        {
            // The report has three dashed sections: identity, times, and execution properties.
            // Durations are TimeSpans shown as total hours, so a 1.5-day hindcast prints as 36.
            var runInformationTextBuilder = new System.Text.StringBuilder();

            runInformationTextBuilder.AppendLine("----------- Run information ------------");

            runInformationTextBuilder.AppendLine(string.Format("Run name: {0}", this.Name));
            runInformationTextBuilder.AppendLine(string.Format("Run ID: {0}", this.Id));
            runInformationTextBuilder.AppendLine(string.Format("Previous run ID: {0}", this.PreviousRunId));

            runInformationTextBuilder.AppendLine("--------------- Times ------------------");

            runInformationTextBuilder.AppendLine(string.Format("Time of forecast: {0}", this.ForecastTime));
            runInformationTextBuilder.AppendLine(string.Format("Hindcast duration (hours): {0}",
                                                               this.Hindcast.TotalHours));
            runInformationTextBuilder.AppendLine(string.Format("Forecast duration (hours): {0}",
                                                               this.Forecast.TotalHours));

            runInformationTextBuilder.AppendLine("--------- Execution properties ---------");
            runInformationTextBuilder.AppendLine(string.Format("Execution machine: {0}", this.ExecutionMachine));
            runInformationTextBuilder.AppendLine(string.Format("Job identifier: {0}", this.JobIdentifier));

            string text = runInformationTextBuilder.ToString();

            // WriteAllText overwrites any earlier report and throws if the run directory does not
            // exist; the fresh-run MohidRun constructor creates it before this is called.
            File.WriteAllText(Path.Combine(this.RunDirectory, MohidModelExecution.RunInformation), text);
        }

        /// <summary>
        /// Overwrites Mohid.log with the given text. MohidRun passes the collected remote output,
        /// or an empty string if none was read.
        /// </summary>
        public void SaveMohidLog(string content) =>
            File.WriteAllText(Path.Combine(this.RunDirectory, MohidModelExecution.MohidLog), content);
    }
}
