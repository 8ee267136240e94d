namespace BriraTra.Selnoren.Mohid.Project
{
    using System;
    using System.Linq;
    using OndeoSystems.Em2s;

    /// <summary>
    /// Keep all the domain Mohid Properties
    /// </summary>
    public class MohidProjectWaterProperties
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MohidProjectWaterProperties"/> class.
        /// </summary>
        public MohidProjectWaterProperties()
        {
            // Stays false unless LoadFromFile finds at least one known property, which only
            // happens when the water properties module is enabled.
            this.HasEnabledProperties = false;

            // The names are matched ignoring case against the NAME attribute of each "property"
            // section.
            this.Salinity = new MohidProjectWaterProperty("salinity");
            this.Temperature = new MohidProjectWaterProperty("temperature");
            this.CohesiveSediment = new MohidProjectWaterProperty("cohesive sediment");
            this.FecalColiforms = new MohidProjectWaterProperty("fecal coliforms");
            this.EscherichiaColi = new MohidProjectWaterProperty("escherichia coli");
            this.T90FecalColiforms = new MohidProjectWaterProperty("T90");
            this.T90EscherichiaColi = new MohidProjectWaterProperty("T90 e.coli");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating weter il has enabled properties
        /// </summary>
        public bool HasEnabledProperties { get; private set; }

        /// <summary>
        /// Gets the salinity property
        /// </summary>
        public MohidProjectWaterProperty Salinity { get; private set; }

        /// <summary>
        /// Gets the temperature property
        /// </summary>
        public MohidProjectWaterProperty Temperature { get; private set; }

        /// <summary>
        /// Gets the cohesive sediment property
        /// </summary>
        public MohidProjectWaterProperty CohesiveSediment { get; private set; }

        /// <summary>
        /// Gets the Fecal Coliforms property
        /// </summary>
        public MohidProjectWaterProperty FecalColiforms { get; private set; }

        /// <summary>
        /// Gets the Escherichia coli property
        /// </summary>
        public MohidProjectWaterProperty EscherichiaColi { get; private set; }

        /// <summary>
        /// Gets the T90 fecal coliforms property
        /// </summary>
        public MohidProjectWaterProperty T90FecalColiforms { get; private set; }

        /// <summary>
        /// Gets the T90 Escherichia coli property
        /// </summary>
        public MohidProjectWaterProperty T90EscherichiaColi { get; private set; }

        /// <summary>
        /// Gets all the properties in use
        /// </summary>
        public MohidProjectWaterProperty[] AllProperties
        {
            get
            {
                return new[]
                           {
                               this.Salinity,
                               this.Temperature,
                               this.CohesiveSediment,
                               this.FecalColiforms,
                               this.EscherichiaColi,
                               this.T90FecalColiforms,
                               this.T90EscherichiaColi
                           };
            }
        }

        #endregion

        /// <summary>
        /// Gets the <see cref="MohidProjectWaterProperty"/> that matches the <see cref="MohidWaterProperty"/>
        /// </summary>
        /// <param name="mohidWaterProperty">Water prpearty . <see cref="MohidWaterProperty"/></param>
        /// <returns>The <see cref="MohidProjectWaterProperty"/> that matches the <see cref="MohidWaterProperty"/></returns>
        public MohidProjectWaterProperty GetWaterProperty(MohidWaterProperty mohidWaterProperty)
        {
            // Throws when no property matches the Mohid name, so every value passed must have one
            // of the names above.
            return this.AllProperties
                .Single(p => p.Name.Equals(mohidWaterProperty.MohidName, StringComparison.OrdinalIgnoreCase));
        }

        /// <exception cref="NotSupportedException">When parsing <param name="fileName"/> file</exception>
        /// <param name="fileName">The catalogue file properties</param>
        internal void LoadFromFile(string fileName)
        {
            try
            {
                var dataFile = new MohidDataFile(fileName);
                foreach (var section in dataFile.Root.GetSections("property"))
                {
                    // A section without NAME fails the whole load.
                    var propertyName = section.GetAttribute("NAME").StringValue;
                    // Unknown names are ignored; listed properties that do not appear stay
                    // disabled with their defaults.
                    MohidProjectWaterProperty property = this.AllProperties.SingleOrDefault(c => c.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase));
                    if (property != null)
                    {
                        property.IsEnabled = true;
                        // A missing BOUNDARY_CONDITION resets to NullGradient rather than keeping
                        // an earlier value.
                        property.BoundaryCondition = section.GetAttributeValue("BOUNDARY_CONDITION", MohidPropertyBoundaryCondition.NullGradient);
                        property.DefaultValue = section.GetAttributeValue("DEFAULTVALUE", property.DefaultValue);
                    }
                }

                this.HasEnabledProperties = this.AllProperties.Any(w => w.IsEnabled);
            }
            catch (Exception e)
            {
                throw new NotSupportedException(StringHelper.FormatCurrentCulture(ProjectResources.ErrorReadingFile, fileName), e);
            }
        }
    }
}
