/*
 * Opens a MOHID project folder, checks its layout and builds the tree of domains described by its
 * Tree.dat file. The constructor first validates the top-level folders and picks the first model
 * folder. It then reads Tree.dat from that folder's exe directory and creates the root domain and
 * its subdomains level by level, so each parent exists before its children. For an embedded
 * Lagrangian model every domain path is resolved under the Lagrangian folder instead of the
 * project root. Once loaded, the project gives the execution directory, checks the run log for
 * success and can empty the folder of the model that is not run.
 */
using BriraTra.Selnoren.Mohid.Project;
using OndeoSystems.Em2s;
using OndeoSystems.Influx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace BriraTra.Selnoren.Mohid.Project
{
    public class MohidProject
    {
        public const string GeneralDataFolder = "GeneralData";
        public const string LagrangianFolder = "Lagrangian";
        public const string InputDataFolder = "InputData";
        public const string TreeDatFileName = "Tree.dat";
        /// <summary>
        /// Read from the root domain's execution directory by CheckMohidRunSuccessful.
        /// </summary>
        const string ErrorAndMessagesLogFileName = "Error_and_Messages_1.log";

        private readonly string projectDirectory;
        /// <summary>
        /// Base for Tree.dat domain paths and for GetAbsolutePath: the Lagrangian subfolder for an
        /// embedded Lagrangian model, otherwise the project root.
        /// </summary>
        private readonly string projectDomainDirectory;
        /// <summary>
        /// Set by CheckProjectStructure, which is why it is not readonly; LoadDomains needs it to
        /// find Tree.dat.
        /// </summary>
        private string firstModelFolderName;
        private readonly MohidModelType modelType;

        public MohidProject(string projectRootDirectory, MohidModelType mohidModeType)
        {
            this.modelType = mohidModeType;
            this.projectDirectory = projectRootDirectory;
            this.projectDomainDirectory = mohidModeType == MohidModelType.EmbeddedLagrangian ? Path.Combine(this.projectDirectory, MohidProject.LagrangianFolder) : this.projectDirectory;
            // The order matters: CheckProjectStructure sets firstModelFolderName, which
            // LoadDomains reads, and LoadDomains assigns RootDomain through CreateRootDomain,
            // handing this still-constructing project to each new domain.
            this.CheckProjectStructure(mohidModeType);
            this.LoadDomains();
        }

        /// <summary>
        /// Null until a level-1 line of Tree.dat is loaded or CreateRootDomain is called, and it
        /// can be set only once.
        /// </summary>
        public MohidProjectDomain RootDomain { get; private set; }

        public string ExecutionDirectory
        {
            get
            {
                // With no root domain there is no exe directory to return, so this throws
                // NotSupportedException, and CheckMohidRunSuccessful throws the same way.
                if (this.RootDomain == null) throw new NotSupportedException();
                return this.RootDomain.ExeDirectory;
            }
        }

        public MohidProjectDomain[] AllDomains
        {
            get
            {
                if (this.RootDomain == null) return new MohidProjectDomain[0];

                // Each read builds a new list through the root domain's PopulateSubDomains; with
                // no root domain the result is an empty array.
                var domains = new List<MohidProjectDomain>();
                this.RootDomain.PopulateSubDomains(ref domains);
                return domains.ToArray();
            }
        }

        /// <summary>
        /// Indicates if the Mohid model is lagrangian
        /// </summary>
        public bool IsLagrangianRun
        {
            get
            {
                return this.modelType != MohidModelType.Eulerian;
            }
        }


        /// <summary>
        /// Only checks that a Lagrangian folder exists under the given root; it does not look
        /// inside it and needs no loaded project.
        /// </summary>
        public static bool IsLagrangianEnabled(string projectRootDirectory)
        {
            string lagrangianFolder = Path.Combine(projectRootDirectory, MohidProject.LagrangianFolder);
            return Directory.Exists(lagrangianFolder);
        }

        public MohidProjectDomain CreateRootDomain(string domainName)
        {
            // A project holds one root domain, so a second call, including one caused by a second
            // level-1 line in Tree.dat, throws NotSupportedException.
            if (this.RootDomain != null) throw new NotSupportedException(ProjectResources.RootDomainModelIsAlreadyDefined);

            this.RootDomain = MohidProjectDomain.CreateRootDomain(this, domainName);
            return this.RootDomain;
        }

        public bool CheckMohidRunSuccessful()
        {
            // Needs a root domain, and File.ReadAllLines throws if the log is absent, so a run
            // that never wrote the log fails instead of returning false.
            string errorAndMessagesLogFileName = Path.Combine(this.ExecutionDirectory, MohidProject.ErrorAndMessagesLogFileName);
            var logLines = File.ReadAllLines(errorAndMessagesLogFileName);
            foreach (string line in logLines)
            {
                String trimmedLine = line.Trim();
                // A line counts only if, after trimming, it starts with SUCCESSFUL and the text
                // after its first colon trims to 1: 'SUCCESSFUL : 1' returns true, while
                // 'SUCCESSFUL : 0' or a bare 'SUCCESSFUL' does not. The first line that passes
                // returns true; if none passes the result is false.
                if (trimmedLine.StartsWith("SUCCESSFUL"))
                {
                    var parts = trimmedLine.Split(':');
                    if (parts.Length > 1 && parts[1].Trim() == "1") return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Empties the folder of the model that is not run: the Lagrangian folder for an Eulerian run, the Eulerian folder for an embedded Lagrangian run
        /// </summary>
        public void DeleteUnnecessaryFolders()
        {
            if (this.modelType == MohidModelType.Eulerian)
            {
                string lagrangianFolder = Path.Combine(this.projectDirectory, MohidProject.LagrangianFolder);
                if (Directory.Exists(lagrangianFolder))
                {
                    // Deleting recursively and then recreating leaves an empty Lagrangian folder,
                    // so the layout rules in CheckProjectStructure still find it on the next load.
                    Directory.Delete(lagrangianFolder, true);
                    Directory.CreateDirectory(lagrangianFolder);
                }
            }
            else if (this.modelType == MohidModelType.EmbeddedLagrangian)
            {
                // The Eulerian folder is the one top-level folder that is neither GeneralData,
                // Lagrangian nor InputData, compared ignoring case; Single throws
                // InvalidOperationException when none or several remain.
                string eulerianFolderName = PathHelper.GetSubDirectories(this.projectDirectory).ToList()
                    .Where(f => !f.Equals(MohidProject.GeneralDataFolder, StringComparison.InvariantCultureIgnoreCase))
                    .Where(f => !f.Equals(MohidProject.LagrangianFolder, StringComparison.InvariantCultureIgnoreCase))
                    .Where(f => !f.Equals(MohidProject.InputDataFolder, StringComparison.InvariantCultureIgnoreCase))
                    .Single();

                eulerianFolderName = Path.Combine(this.projectDirectory, eulerianFolderName);

                if (Directory.Exists(eulerianFolderName))
                {
                    Directory.Delete(eulerianFolderName, true);
                    Directory.CreateDirectory(eulerianFolderName);
                }
            }
        }

        /// <summary>
        /// Get an absolute path that can be used to configure Mohid data files, as a relative path that is relative to the project
        /// </summary>
        internal string GetAbsolutePath(string path)
        {
            // Path.Combine returns the given path unchanged when it is already rooted, so only
            // relative paths are anchored to the domain directory.
            return Path.Combine(this.projectDomainDirectory, path);
        }
        /// <summary>
        /// Enforces the top-level layout: an optional InputData, a required GeneralData, an
        /// optional Lagrangian and exactly one other model folder. For example, GeneralData,
        /// InputData, Lagrangian and Model1 leave three entries with Lagrangian present and pass,
        /// while a second model folder makes four and throws.
        /// </summary>
        private void CheckProjectStructure(MohidModelType mohidModelType)
        {
            //check if the project contains common folders
            var innerFolders = PathHelper.GetSubDirectories(this.projectDirectory).ToList();

            // This Contains/Remove and the GeneralData and Lagrangian checks use the list's
            // default, case-sensitive comparison, while the later filters ignore case.
            if (innerFolders.Contains(MohidProject.InputDataFolder))
            {
                innerFolders.Remove(MohidProject.InputDataFolder);
            }

            if (!innerFolders.Contains(MohidProject.GeneralDataFolder))
            {
                throw new InvalidDataException(ProjectResources.MissingFolderGeneralData.FormatCurrentCulture(MohidProject.GeneralDataFolder));
            }
            if (innerFolders.Contains(MohidProject.LagrangianFolder))
            {
                // With Lagrangian present, the three expected entries are GeneralData, Lagrangian
                // and one model folder; without it, the two are GeneralData and one model folder.
                if (innerFolders.Count != 3)
                {
                    throw new InvalidDataException(ProjectResources.MohidProjectContainsTooMuchFolders);
                }
            }
            else if (innerFolders.Count != 2)
            {
                throw new InvalidDataException(ProjectResources.MohidProjectContainsTooMuchFolders);
            }

            if (mohidModelType == MohidModelType.EmbeddedLagrangian)
            {
                if (!innerFolders.Contains(MohidProject.LagrangianFolder)) throw new InvalidDataException(ProjectResources.LagrangianFolderIsNotFound);

                // For an embedded Lagrangian model the first model folder is the single subfolder
                // of Lagrangian, because Tree.dat is read from there.
                var subfolders = PathHelper.GetSubDirectories(Path.Combine(this.projectDirectory, MohidProject.LagrangianFolder)).ToList();
                if (subfolders.Count != 1)
                {
                    throw new InvalidDataException(ProjectResources.LagrangianFolderContainsTooMuchFolders);
                }
                this.firstModelFolderName = subfolders[0];
            }
            else
            {
                // Otherwise it is the single remaining top-level folder; Single throws if the
                // filters leave none or more than one.
                this.firstModelFolderName = innerFolders
                    .Where(f => !f.Equals(MohidProject.GeneralDataFolder, StringComparison.InvariantCultureIgnoreCase))
                    .Where(f => !f.Equals(MohidProject.LagrangianFolder, StringComparison.InvariantCultureIgnoreCase))
                    .Single();
            }
        }

        /// <summary>
        /// Counts the plus signs on each Tree.dat line as its nesting level and handles the levels
        /// in ascending order, so every parent domain is in the dictionary before a child looks it
        /// up by path. If Tree.dat has no line starting with '+', Max throws on the empty list.
        /// </summary>
        private void LoadDomains()
        {
            // we assume that inside the project directory we have many domain directories, and each domain directory has an exe folder with the nomfich.dat file
            // we can determine the "level" of each folder by the tree.dat file
            string treeDatFileName = Path.Combine(this.projectDomainDirectory, firstModelFolderName, "exe", MohidProject.TreeDatFileName);
            var treeDatLines = this.ReadTreeDatFile(treeDatFileName);

            int lastLevel = treeDatLines.Max(s => s.Count(c => c == '+'));

            var loadedDomainsByRelativePath = new Dictionary<String, MohidProjectDomain>();
            for (int level = 1; level <= lastLevel; level++)
            {
                //get all domains for current level
                var levelDomains = treeDatLines.Where(s => s.Count(c => c == '+') == level);
                foreach (var levelDefinition in levelDomains)
                {
                    this.ProcessDomain(treeDatFileName, loadedDomainsByRelativePath, level, levelDefinition);
                }
            }
        }

        /// <summary>
        /// Turns one Tree.dat line into a domain. With backslash as the directory separator,
        /// '++..\Root\Child\exe' becomes 'Root\Child\exe' with parts Root, Child and exe; the key
        /// is 'Root\Child', the name is Child and the parent key is Root.
        /// </summary>
        private void ProcessDomain(string treeDatFileName, Dictionary<string, MohidProjectDomain> domainsByPath, int level, string levelDefinition)
        {
            //get domain relative path, without plusses and relative path information
            string relativePath = levelDefinition.Replace("+", string.Empty).Replace(@"..\", string.Empty);
            if (Path.IsPathRooted(relativePath))
            {
                throw new InvalidDataException(ProjectResources.PathIsNotRelative.FormatCurrentCulture(relativePath, treeDatFileName));
            }
            string[] pathParts = relativePath.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            // The path must end with an exe folder, compared ignoring case, and have at least one
            // domain folder before it.
            if (pathParts.Length < 2 || !pathParts[pathParts.Length - 1].Equals("exe", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new InvalidDataException(ProjectResources.InvalidLineInFile.FormatCurrentCulture(relativePath, treeDatFileName));
            }
            {
                string exeDirectory = Path.Combine(this.projectDomainDirectory, relativePath);
                // Each domain's exe folder must hold Nomfich.dat, looked up under the domain
                // directory.
                if (!File.Exists(Path.Combine(exeDirectory, "Nomfich.dat")))
                {
                    throw new FileNotFoundException(ProjectResources.FileNomfichDatIsMissing.FormatCurrentCulture(relativePath));
                }
            }
            pathParts = pathParts.Take(pathParts.Length - 1).ToArray();

            //get full path of domain level folder, like level1\level2\level3, from the first level (level1) to the current level
            string key = String.Join(Path.DirectorySeparatorChar.ToString(), pathParts);

            //get domain name, which is the last part of the path
            string domainName = pathParts[pathParts.Length - 1];

            MohidProjectDomain parentDomain = null;
            if (level > 1)
            {
                //get the full path of the parent folder, to retrieve the parent domain
                string parentKey = String.Join(Path.DirectorySeparatorChar.ToString(), pathParts.Take(pathParts.Length - 1));
                // Throws KeyNotFoundException if the parent path was not listed at a lower level.
                parentDomain = domainsByPath[parentKey];
            }

            var domain = this.GetDomain(domainName, parentDomain);
            // A path listed twice makes Add throw ArgumentException.
            domainsByPath.Add(key, domain);
        }

        private List<string> ReadTreeDatFile(string treeDatFileName)
        {
            if (!File.Exists(treeDatFileName))
            {
                // The message names the path relative to the project, not the absolute path that
                // was checked.
                throw new InvalidDataException(ProjectResources.MissingFileName.FormatCurrentCulture(Path.Combine(this.firstModelFolderName, "exe", MohidProject.TreeDatFileName)));
            }

            string[] lines = File.ReadAllLines(treeDatFileName, Encoding.UTF8);
            // Only lines beginning with '+' are domain entries; everything from the first colon on
            // is dropped and the rest is trimmed, while lines without a colon are kept untrimmed.
            return lines
                .Where(s => s.StartsWith('+'))
                .ToList()
                .Select(s => s.Contains(":") ? s.Split(':')[0].Trim() : s)
                .ToList();
        }

        private MohidProjectDomain GetDomain(String domainName, MohidProjectDomain parentDomain)
        {
            MohidProjectDomain domain;
            // No parent means a level-1 line, which becomes the root domain through
            // CreateRootDomain.
            if (parentDomain == null)
            {
                //root domain
                domain = this.CreateRootDomain(domainName);
            }
            else
            {
                domain = parentDomain.CreateSubDomain(domainName);
            }
            return domain;
        }
	}
}
