namespace BriraTra.Selnoren.Mohid.Project
{
    using System;
    using System.Linq;
    using OndeoSystems.Em2s;

    /// <summary>
    /// Waves settings
    /// </summary>
    public class MohidProjectWaves
    {
        #region Private Fields

        private readonly MohidProjectDomain domain;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MohidProjectWaves"/> class.
        /// </summary>
        /// <param name="domain">The domain</param>
        public MohidProjectWaves(MohidProjectDomain domain)
        {
            this.domain = domain;
            this.WaveHeight = new MohidProjectWaveProperty("waveheight", "wave height", "m");
            this.WavePeriod = new MohidProjectWaveProperty("waveperiod", "wave period", "s");
            this.WaveRadiationStress = new MohidProjectWaveProperty("radiationstress", "wave stress", "Pa");
            this.WaveStressX = new MohidProjectWaveProperty("radiationstress_x", "wave stress X", "Pa");
            this.WaveStressY = new MohidProjectWaveProperty("radiationstress_y", "wave stress Y", "Pa");
            // The tag names are matched ignoring case against section names in the waves data
            // file.
            this.WaveDirection = new MohidProjectWaveProperty("wavedirection", "wave direction", "?");
        }
        #endregion

        /// <summary>
        /// Gets all the wave variables in use
        /// </summary>
        public MohidProjectWaveProperty[] All
        {
            get
            {
                return new[]
                           {
                               this.WavePeriod,
                               this.WaveHeight,
                               this.WaveDirection,
                               this.WaveRadiationStress,
                               this.WaveStressX,
                               this.WaveStressY
                           };
            }
        }

        /// <summary>
        /// Gets the wave period variable
        /// </summary>
        public MohidProjectWaveProperty WavePeriod { get; private set; }

        /// <summary>
        /// Gets the wave height variable which is used by the module WaveResults
        /// </summary>
        public MohidProjectWaveProperty WaveHeight { get; private set; }

        /// <summary>
        /// Gets the wave direction variable
        /// </summary>
        public MohidProjectWaveProperty WaveDirection { get; private set; }

        /// <summary>
        /// Gets the radiation stress variable used by the module WaveResults
        /// </summary>
        public MohidProjectWaveProperty WaveRadiationStress { get; private set; }

        /// <summary>
        /// Gets the radiation stress X. To be removed.
        /// </summary>
        [Obsolete("To be removed in 2017")]
        public MohidProjectWaveProperty WaveStressX { get; private set; }

        /// <summary>
        /// Gets the radiation stress Y. To be removed.
        /// </summary>
        [Obsolete("To be removed in 2017")]
        public MohidProjectWaveProperty WaveStressY { get; private set; }

        internal void LoadFromFile(string fileName)
        {
            try
            {
                var dataFile = new MohidDataFile(fileName);
                foreach (var section in dataFile.Root.Sections)
                {
                    var propertyName = section.Name;
                    // Sections whose names are not a known tag are ignored; SingleOrDefault would
                    // throw if two variables shared a tag.
                    MohidProjectWaveProperty property = this.All.SingleOrDefault(c => c.TagName.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase));
                    if (property != null)
                    {
                        // Units and description keep their current values when the section does
                        // not give them.
                        property.Units = section.GetAttributeValue("UNITS", property.Units);
                        property.Description = section.GetAttributeValue("DESCRIPTION", property.Description);
                        // Set only for variables present in the file; variables never seen keep
                        // false.
                        property.ExistInProjectFile = true;
                    }
                }
            }
            catch (Exception e)
            {
                throw new NotSupportedException(StringHelper.FormatCurrentCulture(ProjectResources.ErrorReadingFile, fileName), e);
            }
        }
    }
}
