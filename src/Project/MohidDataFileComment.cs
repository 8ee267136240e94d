using System.Diagnostics;

namespace BriraTra.Selnoren.Mohid.Project
{
    /// <summary>
    /// A comment line (starting with '!') or a blank line of a data file.
    /// </summary>
    [DebuggerDisplay("{Comment}")]
    public class MohidDataFileComment : MohidDataFileItem
    {
        public MohidDataFileComment(string comment)
        {
            Comment = comment;
        }

        #region Public Properties

        public string Comment
        {
            get;
            private set;
        }

        #endregion

        #region Internal Methods

        internal override string[] GetContent()
        {
            return new[] { Comment };
        }

        #endregion
    }
}
