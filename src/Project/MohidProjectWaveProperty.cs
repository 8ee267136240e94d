namespace BriraTra.Selnoren.Mohid.Project
{
    using System.Diagnostics;

    /// <summary>
    /// Mohid Wave Variable
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class MohidProjectWaveProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MohidProjectWaveProperty"/> class.
        /// </summary>
        /// <param name="tagName">The variable tag name  in the Mohid results files</param>
        /// <param name="name">The variable name</param>
        /// <param name="units">The variable units</param>
        public MohidProjectWaveProperty(string tagName, string name, string units)
        {
            this.TagName = tagName;
            this.Name = name;
            this.Units = units;
            // The description starts as the name and may be replaced by the DESCRIPTION attribute
            // of the wave data file.
            this.Description = name;
        }

        /// <summary>
        /// Gets or sets the variable tag name in the Mohid results files
        /// </summary>
        public string TagName { get; set; }

        /// <summary>
        /// Gets or sets the variable name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the variable description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the variable units
        /// </summary>
        public string Units { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the property exist in the results file
        /// </summary>
        [System.Obsolete("To be removed in 2017, required for Mohid compatibility")]
        public bool ExistInProjectFile { get; set; }
    }
}
