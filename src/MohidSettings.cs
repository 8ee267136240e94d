namespace BriraTra.Selnoren.Mohid
{
    /// <summary>
    /// Settings of the "Mohid" configuration section, read once by
    /// <see cref="MohidEnvironment.InitializeEnvironment"/>.
    /// </summary>
    internal class MohidSettings
    {
        #region Properties
        // --------------------------------------------------------------------
        // Properties
        // --------------------------------------------------------------------

        /// <summary>
        /// Path of the HDF5 bridge assembly; a relative path is taken from the executing directory.
        /// </summary>
        public string HdfBridge { get; set; }

        /// <summary>
        /// Path of the program that merges the MPI sub-domain results; a relative path is taken
        /// from the executing directory.
        /// </summary>
        public string MpiDomainConsolidationExecutable { get; set; }

        public bool RemoteNodeUseSsl { get; set; }
        public string RemoteNodePort { get; set; }
        public string RemoteNodeUserName { get; set; }
        public string RemoteNodePassword { get; set; }
        #endregion
    }
}
