namespace BriraTra.Selnoren.Mohid.Project
{
    /// <summary>
    /// An item of a water-model data file: a section, an attribute, a comment or a keyword.
    /// </summary>
    public abstract class MohidDataFileItem
    {
        #region Internal Methods

        /// <summary>
        /// Gets the lines of the file that this item writes.
        /// </summary>
        internal abstract string[] GetContent();

        #endregion
    }
}
