namespace BriraTra.Selnoren.Mohid.Project
{
    using System.Diagnostics;

    /// <summary>
    /// A property in the Water properties list
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class MohidProjectWaterProperty
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MohidProjectWaterProperty"/> class.
        /// </summary>
        /// <param name="name">The property name</param>
        public MohidProjectWaterProperty(string name)
        {
            this.Name = name;
            // NullGradient is the boundary condition until a data file sets another one;
            // DefaultValue starts at zero.
            this.BoundaryCondition = MohidPropertyBoundaryCondition.NullGradient;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the property name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the boundary condition
        /// </summary>
        public MohidPropertyBoundaryCondition BoundaryCondition { get; set; }

        /// <summary>
        /// Gets or sets the default value
        /// </summary>
        public double DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the property in question is enabled
        /// </summary>
        public bool IsEnabled { get; set; }
        #endregion
    }
}
