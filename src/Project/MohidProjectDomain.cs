namespace BriraTra.Selnoren.Mohid.Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using OndeoSystems.Em2s;
    using OndeoSystems.Influx;

    /// <summary>
    /// A domain of a Mohid project with its modules, discharges and properties
    /// </summary>
    [DebuggerDisplay("{DomainName}")]
    public class MohidProjectDomain
    {
        #region Constants

        /// <summary>
        /// The folder that contains the executable
        /// </summary>
        public const string ExeFolder = "exe";

        /// <summary>
        /// The folder that contains the data
        /// </summary>
        public const string DataFolder = "data";

        /// <summary>
        /// The folder that contains the results
        /// </summary>
        public const string ResFolder = "res";

        /// <summary>
        /// The name of the Mohid data file that contains all the required paths to execute a project
        /// </summary>
        public const string Nomfichdat = "Nomfich.dat";

        /// <summary>
        /// The time serie location file name
        /// </summary>
        public const string TimeSeriesLocationFileName = "TimeSeriesLocation.dat";

        #endregion

        #region Fields

        /// <summary>
        /// The owning project, used to resolve the domain folder and the execution directory for
        /// result paths.
        /// </summary>
        private readonly MohidProject mohidProject;
        /// <summary>
        /// Keys that every Nomfich.dat must define; a missing one makes the domain fail to load,
        /// and each one not ending in a separator must name an existing file.
        /// </summary>
        private readonly string[] mandatoryNomFichParameters = new[] {
            "IN_DAD3D",
            "IN_BATIM",
            "ROOT",
            "ROOT_SRT",
            "IN_MODEL",
            "SURF_DAT",
            "DOMAIN",
            "BOT_DAT",
            "AIRW_DAT",
            "IN_TURB"
        };

        /// <summary>
        /// Filled by each child's constructor, so a domain lists its subdomains in creation order.
        /// </summary>
        private readonly List<MohidProjectDomain> children = new List<MohidProjectDomain>();
        private readonly List<MohidProjectDischarge> euleriaDischarges = new List<MohidProjectDischarge>();
        private readonly IList<MohidProjectDischarge> lagrangianDischarges = new List<MohidProjectDischarge>();

        #endregion

        #region Constructors

        /// <summary>
        /// Property holders are created before the constructor chain goes on, because LoadDomain
        /// fills them and MohidProjectModules reads this domain while it is still being built.
        /// </summary>
        private MohidProjectDomain()
        {
            this.WaterProperties = new MohidProjectWaterProperties();
            this.AtmosphereProperties = new MohidProjectAtmosphereProperties(this);
            this.Waves = new MohidProjectWaves(this);
        }

        /// <summary>
        /// All loading happens here: a domain either exists fully checked and loaded or its
        /// construction throws.
        /// </summary>
        private MohidProjectDomain(MohidProject mohidProject, MohidProjectDomain parentDomain, string domainName, int nestedLevel)
            : this()
        {
            this.mohidProject = mohidProject;
            this.ParentDomain = parentDomain;
            this.DomainName = domainName;
            this.NestedLevel = nestedLevel;

            // Walks up to the domain with no parent; for the root this is the domain itself.
            this.RootDomain = this;
            while (this.RootDomain.ParentDomain != null)
            {
                this.RootDomain = this.RootDomain.ParentDomain;
            }

            var path = new List<string>();
            // Builds the folder chain from the root down, for example Root, Child, Grand gives
            // Root/Child/Grand with the platform separator.
            for (var current = this; current != null; current = current.ParentDomain)
            {
                path.Insert(0, current.DomainName);
            }

            this.DomainRelativePath = string.Join(Path.DirectorySeparatorChar.ToString(), path);
            this.DomainAbsoluteDirectory = this.mohidProject.GetAbsolutePath(this.DomainRelativePath);

            // Checking Nomfich.dat must come before LoadDomain, since the modules read the same
            // file and expect the mandatory keys to be there.
            this.CkeckNomfichDatFile();
            this.LoadDomain();

            if (parentDomain != null)
            {
                // The child adds itself to the parent only once it is loaded, so a child that
                // fails to load is not listed among the parent's children.
                parentDomain.children.Add(this);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the domain
        /// </summary>
        public string DomainName { get; private set; }

        /// <summary>
        /// Gets the parent domain
        /// </summary>
        public MohidProjectDomain ParentDomain { get; private set; }

        /// <summary>
        /// Gets the nested level, Root = 1
        /// </summary>
        public int NestedLevel { get; private set; }

        /// <summary>
        /// Gets the root domain
        /// </summary>
        public MohidProjectDomain RootDomain { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the current domain is root
        /// </summary>
        public bool IsRootDomain => this.ParentDomain == null;

        /// <summary>
        /// Gets the children domains
        /// </summary>
        public MohidProjectDomain[] ChildrenDomains => this.children.ToArray();

        /// <summary>
        /// Gets the discharges
        /// </summary>
        public IList<MohidProjectDischarge> EulerianDischarges => this.euleriaDischarges;
        
        /// <summary>
        /// Gets the lagrangian discharges
        /// </summary>
        public IList<MohidProjectDischarge> LagrangianDischarges => this.lagrangianDischarges;

        /// <summary>
        /// Gets properties state used by Mohid Water Property 
        /// </summary>
        public MohidProjectWaterProperties WaterProperties { get; private set; }

        /// <summary>
        /// Gets wave properties properties used by WaveResults
        /// </summary>
        public MohidProjectWaves Waves { get; private set; }

        /// <summary>
        /// Gets the modules
        /// </summary>
        public MohidProjectModules Modules { get; private set; }

        /// <summary>
        /// Gets atmosphere properties for Mohid Atmosphere results
        /// </summary>
        public MohidProjectAtmosphereProperties AtmosphereProperties { get; private set; }

        /// <summary>
        /// Gets the absolute domain folder path
        /// </summary>
        public string DomainAbsoluteDirectory { get; private set; } 

        /// <summary>
        /// Gets the domain directory relative path
        /// </summary>
        public string DomainRelativePath { get; private set; }

        /// <summary>
        /// Gets the exefolder directory
        /// </summary>
        public string ExeDirectory => Path.Combine(this.DomainAbsoluteDirectory, ExeFolder);

        /// <summary>
        /// Gets the data directory
        /// </summary>
        public string DataDirectory => Path.Combine(this.DomainAbsoluteDirectory, DataFolder);

        /// <summary>
        /// Gets the results directory
        /// </summary>
        public string ResultsDirectory => Path.Combine(this.DomainAbsoluteDirectory, ResFolder);

        /// <summary>
        /// Gets the Nomfich.dat file 
        /// </summary>
        public string MohidProjectFilePath => Path.Combine(this.DomainAbsoluteDirectory, ExeFolder, Nomfichdat);

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a subdomain for the current domain
        /// </summary>
        /// <param name="domainName">The subdomain name</param>
        /// <returns>New subdomain</returns>
        public MohidProjectDomain CreateSubDomain(string domainName)
        {
            // Nested level counts from 1 at the root, so a direct child of the root is level 2.
            return new MohidProjectDomain(this.mohidProject, this, domainName, this.NestedLevel + 1);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Entry point for building the tree; the root has no parent and level 1.
        /// </summary>
        internal static MohidProjectDomain CreateRootDomain(MohidProject mohidProject, string domainName)
        {
            return new MohidProjectDomain(mohidProject, null, domainName, 1);
        }

        /// <summary>
        /// Populates the list with all subdomains of ours
        /// </summary>
        /// <param name="list">Subdomain list</param>
        internal void PopulateSubDomains(ref List<MohidProjectDomain> list)
        {
            // Depth first, parent before children, so the list starts with this domain.
            list.Add(this);
            foreach (var i in this.children)
            {
                i.PopulateSubDomains(ref list);
            }
        }

        /// <summary>
        /// Converts a domain relative path to the main domain absolute path
        /// It's required to know the execution path.
        /// </summary>
        /// <param name="relative">The domain relative path</param>
        /// <returns>Absolute path understood by the execution time</returns>
        internal string GetAbsolutePathToRootExecutionFolder(string relative)
        {
            // Only relative paths are accepted, because every Nomfich.dat value is read relative
            // to the root executable folder.
            if (Path.IsPathRooted(relative))
            {
                throw new NotSupportedException(StringHelper.FormatCurrentCulture(ProjectResources.PathIsNotRelative, relative));
            }

            // Every domain, nested or not, resolves against the root domain's exe folder, since
            // execution runs from there. For example "../data/x.dat" becomes the root data
            // folder's x.dat.
            return Path.GetFullPath(Path.Combine(this.RootDomain.ExeDirectory, relative));
        }

        /// <summary>
        /// Converts a domain relative path to the main domain absolute path using result directory as base.
        /// It's required to know the execution path.
        /// </summary>
        /// <param name="fileName">The result file</param>
        /// <returns>A relative path understood by the execution time using Mohid results folder as base</returns>
        internal string GetExecutionRelativePathUsingResultFolder(string fileName)
        {
            var resultFile = Path.Combine(this.ResultsDirectory, fileName);
            // Result paths are given relative to the project execution directory rather than as
            // absolute paths.
            return PathHelper.GetRelativePathTo(this.mohidProject.ExecutionDirectory, resultFile);
        }

        #endregion

        private void CkeckNomfichDatFile()
        {
            string nomfichDatPath = this.MohidProjectFilePath;

            try
            {
                var dataFile = new MohidDataFile(nomfichDatPath);
                var nomfichdatParams = new List<string>(this.mandatoryNomFichParameters);

                // ToDictionary throws on a repeated key name, which surfaces as a read error for
                // the file.
                var keys = dataFile.Root.Attributes.ToDictionary(s => s.Name, s => s.StringValue);

                foreach (var nomfichdatParam in nomfichdatParams)
                {
                    if (!keys.ContainsKey(nomfichdatParam))
                    {
                        throw new NotSupportedException(StringHelper.FormatCurrentCulture(ProjectResources.MissingKeyInFile, nomfichdatParam, Path.Combine(this.DomainRelativePath, ExeFolder, Nomfichdat)));
                    }
                }

                foreach (var keyValue in dataFile.Root.Attributes)
                {
                    var keyIsMandatory = nomfichdatParams.Contains(keyValue.Name);
                    var keyValueString = keyValue.StringValue;

                    // A value ending in a separator is a folder and is not checked for existence;
                    // other values are resolved even when not mandatory, so an absolute path in
                    // any key fails.
                    if (!keyValueString.EndsWith($"{Path.DirectorySeparatorChar}"))
                    {
                        var absoluteKeyValue = this.GetAbsolutePathToRootExecutionFolder(keyValueString);
                        if (keyIsMandatory && !File.Exists(absoluteKeyValue))
                        {
                            throw new NotSupportedException(StringHelper.FormatCurrentCulture(ProjectResources.MissingFileName, keyValueString));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including the more specific messages above, is wrapped so the
                // caller always sees the Nomfich.dat path as the outer message.
                throw new NotSupportedException(StringHelper.FormatCurrentCulture(ProjectResources.ErrorReadingFile, nomfichDatPath), e);
            }
        }

        /// <summary>
        /// Order matters only in that Modules must exist first; each loader uses a module's data
        /// file name.
        /// </summary>
        private void LoadDomain()
        {
            // Create the modules
            this.Modules = new MohidProjectModules(this);

            // Atmosphere properties
            this.AtmosphereProperties.LoadFromFile(this.Modules.Atmosphere.DataFileName);

            // Discharges
            if (this.Modules.Discharges.IsEnabled)
            {
                this.LoadDischarges();
            }

            // Water properties
            if (this.Modules.WaterProperties.IsEnabled)
            {
                this.WaterProperties.LoadFromFile(this.Modules.WaterProperties.DataFileName);
            }

            // Waves
            if (this.Modules.Waves.IsEnabled)
            {
                this.Waves.LoadFromFile(this.Modules.Waves.DataFileName);
            }

            // Lagrangian
            if (this.Modules.Lagrangian.IsEnabled)
            {
                this.LoadLagrangianDischarges();
            }
        }

        private void LoadDischarges()
        {
            // Only the file name is kept and it is looked up in this domain's own data folder,
            // whatever folder the Nomfich.dat value pointed to.
            var dischargesFile = Path.GetFileName(this.Modules.Discharges.DataFileName);
            var filePath = Path.Combine(this.DomainAbsoluteDirectory, DataFolder, dischargesFile);

            try
            {
                var dataFile = new MohidDataFile(filePath);
                // Each "discharge" section becomes one Eulerian discharge; a file with no such
                // sections leaves the list empty.
                foreach (var section in dataFile.Root.GetSections("discharge"))
                {
                    var discharge = MohidProjectDischarge.CreateFromDischargeDataFile(section);
                    this.euleriaDischarges.Add(discharge);
                }
            }
            catch (Exception e)
            {
                throw new NotSupportedException(StringHelper.FormatCurrentCulture(ProjectResources.ErrorReadingFile, filePath), e);
            }
        }

        private void LoadLagrangianDischarges()
        {
            var dischargesFile = Path.GetFileName(this.Modules.Lagrangian.DataFileName);
            var filePath = Path.Combine(this.DomainAbsoluteDirectory, DataFolder, dischargesFile);

            try
            {
                var dataFile = new MohidDataFile(filePath);

                // Lagrangian discharges come from "ORIGIN_CLONE" sections of the particle data
                // file.
                foreach (var section in dataFile.Root.GetSections("ORIGIN_CLONE"))
                {
                    var discharge = MohidProjectDischarge.CreateFromLagrangianDataFile(section);
                    this.lagrangianDischarges.Add(discharge);
                }
            }
            catch (Exception e)
            {
                throw new NotSupportedException(StringHelper.FormatCurrentCulture(ProjectResources.ErrorReadingFile, filePath), e);
            }
        }
    }
}
