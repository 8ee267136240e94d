namespace BriraTra.Selnoren.Mohid.Project
{
    using System;
    using System.Diagnostics;
    using OndeoSystems.Em2s;

    /// <summary>
    /// A mohid module in a domain
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class MohidProjectModule
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MohidProjectModule"/> class.
        /// </summary>
        /// <param name="domain">Curent domain</param>
        /// <param name="name">Module name</param>
        /// <param name="dataKeyword">Module data keyword</param>
        public MohidProjectModule(MohidProjectDomain domain, string name, string dataKeyword)
            : this(domain, name, dataKeyword, string.Empty, string.Empty, string.Empty)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="MohidProjectModule"/> class.
        /// </summary>
        /// <param name="domain">Curent domain</param>
        /// <param name="name">Module name</param>
        /// <param name="dataKeyword">Module data keyword</param>
        /// <param name="hdfKeyword">Module HDF keyword</param>
        /// <param name="initialKeyword">Module initial condition keyword</param>
        /// <param name="finalKeyword">Module final condition keyword</param>
        public MohidProjectModule(MohidProjectDomain domain, string name, string dataKeyword, string hdfKeyword, string initialKeyword, string finalKeyword)
        {
            // A module can be built for any keyword; it is marked enabled only if that keyword
            // appears in Nomfich.dat.
            this.Name = name;
            this.domain = domain;
            // Only the data keyword is required; the HDF, initial and final keywords may be empty.
            if (string.IsNullOrWhiteSpace(dataKeyword))
            {
                throw new ArgumentNullException(nameof(dataKeyword));
            }

            this.DataKeyword = dataKeyword;
            this.HdfKeyword = hdfKeyword;
            this.InitialKeyword = initialKeyword;
            this.FinalKeyword = finalKeyword;
            // The module name serves as the default HDF file name.
            this.DefaultHDFFileName = name;
            // Reads Nomfich.dat at construction, so each module opens the file again.
            this.LoadConfiguration();
        }

        #endregion

        #region Private Fields

        private readonly MohidProjectDomain domain;

        #endregion

        #region Properties

        /// <summary>
        /// Gets name of the module
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the module is enabled or not
        /// </summary>
        public bool IsEnabled { get; private set; }

        /// <summary>
        /// Gets the data module keyword
        /// </summary>
        public string DataKeyword { get; private set; }

        /// <summary>
        /// Gets the HDF module keyword
        /// </summary>
        public string HdfKeyword { get; private set; }

        /// <summary>
        /// Gets the initial condition keyword
        /// </summary>
        public string InitialKeyword { get; private set; }

        /// <summary>
        /// Gets the final condition keyword
        /// </summary>
        public string FinalKeyword { get; private set; }

        /// <summary>
        /// Gets the default HDF file name
        /// </summary>
        public string DefaultHDFFileName { get; private set; }

        /// <summary>
        /// Gets the data module file name
        /// </summary>
        public string DataFileName { get; private set; }

        /// <summary>
        /// Gets the HDF module file name
        /// </summary>
        public string HdfFileName { get; private set; }

        /// <summary>
        /// Gets the initial condition file name
        /// </summary>
        public string InitialFileName { get; private set; }

        /// <summary>
        /// Gets the final condition file name
        /// </summary>
        public string FinalFileName { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the module contains a HDF keyword to dump the results
        /// </summary>
        public bool IsCompleteDefinition => !string.IsNullOrWhiteSpace(this.HdfKeyword);

        #endregion

        #region Private Methods

        /// <summary>
        /// Loads domain modules state from MOHID data file
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                var mohidDataFile = new MohidDataFile(this.domain.MohidProjectFilePath);

                // IN_MODEL = ../data/in.model.dat
                var dataAttribute = mohidDataFile.Root.GetAttribute(this.DataKeyword);
                // A missing data keyword leaves the module disabled and every file name null.
                if (dataAttribute != null)
                {
                    this.IsEnabled = true;
                    var relativeDataFilePath = dataAttribute.StringValue;
                    this.DataFileName = this.GetAbsolutePathToRootExecutionFolder(relativeDataFilePath);

                    // If defined a results file has been defined
                    if (this.IsCompleteDefinition)
                    {
                        // DOMAIN_HDF = ../res/Domain.hdf5 
                        if (mohidDataFile.Root.GetAttribute(this.HdfKeyword) != null)
                        {
                            var hdfFileRelative = mohidDataFile.Root.GetAttribute(this.HdfKeyword).StringValue;
                            this.HdfFileName = this.GetAbsolutePathToRootExecutionFolder(hdfFileRelative);
                        }

                        // ASSIMILA_INI = ../data/assimila_ini.dat
                        if (mohidDataFile.Root.GetAttribute(this.InitialKeyword) != null)
                        {
                            var initialFileRelative = mohidDataFile.Root.GetAttribute(this.InitialKeyword).StringValue;
                            this.InitialFileName = this.GetAbsolutePathToRootExecutionFolder(initialFileRelative);
                        }

                        // ASSIMILA_FIN = ../res/assimila_fin.dat
                        if (mohidDataFile.Root.GetAttribute(this.FinalKeyword) != null)
                        {
                            var finalFileRelative = mohidDataFile.Root.GetAttribute(this.FinalKeyword).StringValue;
                            this.FinalFileName = this.GetAbsolutePathToRootExecutionFolder(finalFileRelative);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures, including a path that is not relative, are reported against this
                // domain's Nomfich.dat.
                throw new NotSupportedException(StringHelper.FormatCurrentCulture(ProjectResources.ErrorReadingFile, this.domain.MohidProjectFilePath), e);
            }
        }

        private string GetAbsolutePathToRootExecutionFolder(string relative)
        {
            return this.domain.GetAbsolutePathToRootExecutionFolder(relative);
        }
        #endregion
    }
}
