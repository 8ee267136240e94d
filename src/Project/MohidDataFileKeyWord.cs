using System.Diagnostics;

namespace BriraTra.Selnoren.Mohid.Project
{
    /// <summary>
    /// A line of a data file holding a keyword alone, without a ':' and a value.
    /// </summary>
    [DebuggerDisplay("{keyword}")]
    public class MohidDataFileKeyWord : MohidDataFileItem
    {
        #region Fields

        private readonly string keyword;

        #endregion

        public MohidDataFileKeyWord(string keyword)
        {
            this.keyword = keyword;
        }

        #region Internal Methods

        internal override string[] GetContent()
        {
            return new[] { keyword };
        }

        #endregion
    }
}
