namespace BriraTra.Selnoren.Mohid.Execution
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a collection of Eulerian best files (ex : bestfile.srh)
    /// </summary>
    public class MohidEulerianBestFiles
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MohidEulerianBestFiles"/> class.
        /// </summary>
        public MohidEulerianBestFiles()
        {
        }

        /// <summary>
        /// The best file.
        /// </summary>
        private class BestFile
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="BestFile"/> class.
            /// </summary>
            /// <param name="domain">The domain.</param>
            /// <param name="fileType">Type of the file.</param>
            /// <param name="fileName">Name of the file.</param>
            public BestFile(MohidDomain domain, MohidEulerianBestFilesType fileType, string fileName)
            {
                this.Domain = domain;
                this.FileType = fileType;
                this.FileName = fileName;
            }

            /// <summary>
            /// Gets the name of the file.
            /// </summary>
            public string FileName { get; private set; }

            /// <summary>
            /// Gets the domain.
            /// </summary>
            public MohidDomain Domain { get; private set; }

            /// <summary>
            /// Type of the file.
            /// </summary>
            public MohidEulerianBestFilesType FileType { get; private set; }
        }

        /// <summary>
        /// Adds the file.
        /// </summary>
        /// <param name="domain">The domain.</param>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="fileName">Name of the file.</param>
        public void AddFile(MohidDomain domain, MohidEulerianBestFilesType fileType, string fileName)
        {
            // There is no duplicate check. A second entry for the same domain and type makes
            // GetFileName throw for that pair.
            this.bestFiles.Add(new BestFile(domain, fileType, fileName));
        }

        /// <summary>
        /// Gets the name of a best file from a given domain and a given type.
        /// </summary>
        /// <param name="domain">The domain.</param>
        /// <param name="fileType">Type of the file.</param>
        public string GetFileName(MohidDomain domain, MohidEulerianBestFilesType fileType)
        {
            // Single throws InvalidOperationException when no entry matches or when more than one
            // does. Domains are compared with ==.
            return this.bestFiles.Single(f => f.Domain == domain && f.FileType == fileType).FileName;
        }

        /// <summary>
        /// Entries are kept in insertion order and searched linearly on each lookup.
        /// </summary>
        private readonly List<BestFile> bestFiles = new List<BestFile>();
    }
}
