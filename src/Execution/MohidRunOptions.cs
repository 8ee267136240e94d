using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace BriraTra.Selnoren.Mohid.Execution
{
    /// <summary>
    /// Defines options that should be applied when performing a model run.
    /// </summary>
    [DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
    public class MohidRunOptions
    {
        /// <summary>
        /// Initializes a new <see cref="MohidRunOptions"/>.
        /// </summary>
        public MohidRunOptions()
        {
            // Every collection and string starts non-null so a freshly built object serializes and
            // is read back without null members.
            ManualDischarges = new Collection<UserDischarge>();
            ConfiguredDischarges = new Collection<UserDischarge>();
            UserForcingOptions = new MohidForcingOptions();
            RemoteNodeName = string.Empty;
            ExecutableProfileName = string.Empty;
        }

        /// <summary>
        /// Gets/sets whether to use remote execution for this MOHID run or not.
        /// </summary>
        [DataMember]
        public bool UseRemoteExecution { get; set; }

        /// <summary>
        /// Gets/sets remote node name where the mohid has to run.
        /// </summary>
        [DataMember]
        public string RemoteNodeName { get; set; }

        /// <summary>
        /// Gets/sets the executable profile name.
        /// </summary>
        [DataMember]
        public string ExecutableProfileName { get; set; }

        /// <summary>
        /// Gets/sets whether to assemble MPI sub-domain results in the 
        /// grid domain or not.
        /// </summary>
        [DataMember]
        public bool UseMpiDomainConsolidation { get; set; }

        /// <summary>
        /// Gets/sets the list of user defined discharges.
        /// </summary>
        [DataMember]
        public Collection<UserDischarge> ManualDischarges { get; set; }
        
        /// <summary>
        /// Gets/sets the list of configured discharges.
        /// </summary>
        [DataMember]
        public Collection<UserDischarge> ConfiguredDischarges { get; set; }

        /// <summary>
        /// Gets/sets the user forcing options
        /// </summary>
        [DataMember]
        public MohidForcingOptions UserForcingOptions { get; set; }

        /// <summary>
        /// Saves the specified options object to the file at the
        /// specified path.
        /// </summary>
        /// <param name="fileName">Path of the file to save the options to.</param>
        /// <param name="options">Options object to save.</param>
        public static void SaveToFile(string fileName, MohidRunOptions options)
        {
            // The serializer is built for the root type only, so types inside the graph must be
            // reachable through their declared member types.
            DataContractSerializer serializer = new DataContractSerializer(typeof(MohidRunOptions));

            // Ensure path exists
            string directory = Path.GetDirectoryName(fileName);
            // GetDirectoryName returns empty for a bare file name, meaning the current directory,
            // which needs no creation.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Save object
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            writerSettings.Encoding = Encoding.UTF8;
            // XmlWriter.Create overwrites any existing file; disposing the writer flushes and
            // closes it, so the file is complete only after the using block ends.
            using (XmlWriter writer = XmlWriter.Create(fileName, writerSettings))
            {
                serializer.WriteObject(writer, options);
            }                     
        }

        /// <summary>
        /// Loads an options object from the file at the specified
        /// path.
        /// </summary>
        /// <param name="fileName">File name to load from.</param>
        /// <returns>Run options object.</returns>
        public static MohidRunOptions LoadFromFile(string fileName)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(MohidRunOptions));
            // FileShare.Read lets other readers open the file at the same time but blocks writers
            // until loading finishes.
            using (FileStream fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The "as" cast yields null if the root element deserializes to a different type,
                // so callers must handle a null result; a missing file throws instead.
                return serializer.ReadObject(fs) as MohidRunOptions;
            }
        }

        /// <summary>
        /// DataContractSerializer skips constructors, so without this hook both discharge lists
        /// would be null whenever the file omits them; a list present in the file replaces these
        /// empty ones.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            ManualDischarges = new Collection<UserDischarge>();
            ConfiguredDischarges = new Collection<UserDischarge>();
        }
    }
}
