using System.IO;
using System.Text;

namespace BriraTra.Selnoren.Mohid.Project
{
    /// <summary>
    /// A water-model data file, loaded into <see cref="Root"/> and written back by
    /// <see cref="Save"/>; lines that are not changed are saved as they were read.
    /// </summary>
    public class MohidDataFile
    {
        #region Fields

        // Latin-1 maps every byte to one character and back, so unchanged lines keep their bytes
        // (such as "ºC" in units) whatever encoding the file was written in.
        private static readonly Encoding FileEncoding = Encoding.Latin1;

        #endregion

        public MohidDataFile(string fileName)
            : this(fileName, false)
        {
        }

        /// <param name="fileName">The data file path.</param>
        /// <param name="createIfMissing">True to start from an empty file when it does not exist
        /// yet; <see cref="Save"/> then creates it.</param>
        public MohidDataFile(string fileName, bool createIfMissing)
        {
            FileName = fileName;

            var content = createIfMissing && !File.Exists(fileName) ? new string[0] : File.ReadAllLines(fileName, FileEncoding);

            Root = MohidDataFileSection.CreateRootItem(content);
        }

        #region Public Properties

        public string FileName
        {
            get;
            private set;
        }

        public MohidDataFileSection Root
        {
            get;
            private set;
        }

        #endregion

        #region Public Methods

        public void Save()
        {
            File.WriteAllLines(FileName, Root.GetContent(), FileEncoding);
        }

        #endregion
    }
}
