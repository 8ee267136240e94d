/*
 * Holds the six atmosphere inputs of a domain, each starting with fixed units, a description and
 * default settings, and overwrites them from the property sections of a MOHID data file.
 * LoadFromFile matches each section to a property by name and passes the current value as the
 * fallback for every attribute it reads.
 */
using OndeoSystems.Em2s;
using System.Diagnostics;
using System.Linq;

namespace BriraTra.Selnoren.Mohid.Project
{
	public class MohidProjectAtmosphereProperties
	{
		private readonly MohidProjectDomain domain;

		public MohidProjectAtmosphereProperties(MohidProjectDomain domain)
		{
			this.domain = domain;

			this.SolarRadiation = new MohidProjectAtmosphereProperty(domain, "solar radiation", "W/m2", "solar radiation");
			this.CloudCover = new MohidProjectAtmosphereProperty(domain, "cloud cover", "fraction", "cloud cover");
			this.RelativeHumidity = new MohidProjectAtmosphereProperty(domain, "relative humidity", "fraction", "relative humidity");
			this.AirTemperature = new MohidProjectAtmosphereProperty(domain, "air temperature", "°C", "air temperature");
			this.WindVelocityX = new MohidProjectAtmosphereProperty(domain, "wind velocity X", "m/s", "wind velocity X");
			this.WindVelocityY = new MohidProjectAtmosphereProperty(domain, "wind velocity Y", "m/s", "wind velocity Y");
		}

		public MohidProjectAtmosphereProperty[] All
		{
			get
			{
				// A new array on each call, always in the same order; LoadFromFile searches it to
				// match sections.
				return new MohidProjectAtmosphereProperty[] { this.SolarRadiation, this.CloudCover, this.RelativeHumidity, this.AirTemperature, this.WindVelocityX, this.WindVelocityY };
			}
		}

		public MohidProjectAtmosphereProperty SolarRadiation { get; private set; }
		public MohidProjectAtmosphereProperty CloudCover { get; private set; }
		public MohidProjectAtmosphereProperty RelativeHumidity { get; private set; }
		public MohidProjectAtmosphereProperty AirTemperature { get; private set; }
		public MohidProjectAtmosphereProperty WindVelocityX { get; private set; }
		public MohidProjectAtmosphereProperty WindVelocityY { get; private set; }

		internal void LoadFromFile(string fileName)
		{
			try
			{
				var file = new MohidDataFile(fileName);
				var propertySections = file.Root.GetSections("property");
				foreach (var propertySection in propertySections)
				{
					string propertyName = propertySection.GetAttribute("NAME").StringValue;
					// Names are compared ignoring case, and sections that name anything other than
					// the six properties are skipped.
					MohidProjectAtmosphereProperty atmosphereProperty = this.All.SingleOrDefault(c => c.Name.Equals(propertyName, System.StringComparison.InvariantCultureIgnoreCase));
					if (atmosphereProperty != null)
					{
						// Each attribute is read with the property's current value as the
						// fallback, so the constructor defaults apply where a section gives
						// nothing.
						atmosphereProperty.Units = propertySection.GetAttributeValue("UNITS", atmosphereProperty.Units);
						atmosphereProperty.Description = propertySection.GetAttributeValue("DESCRIPTION", atmosphereProperty.Description);
						atmosphereProperty.RemainConstant = propertySection.GetAttributeValue("REMAIN_CONSTANT", atmosphereProperty.RemainConstant);
						atmosphereProperty.UseTimeSeries = propertySection.GetAttributeValue("TIME_SERIE", atmosphereProperty.UseTimeSeries);
						atmosphereProperty.TimeSeriesFileName = propertySection.GetAttributeValue("FILENAME", atmosphereProperty.TimeSeriesFileName);
						atmosphereProperty.TimeSeriesDataColumn = propertySection.GetAttributeValue("DATA_COLUMN", atmosphereProperty.TimeSeriesDataColumn);
						atmosphereProperty.OutputHdf = propertySection.GetAttributeValue("OUTPUT_HDF", atmosphereProperty.OutputHdf);
					}
				}
			}
			catch (System.Exception ex)
			{
				// Any failure while reading or applying the file is rethrown as
				// NotSupportedException naming the file, with the original exception kept as the
				// inner one.
				throw new System.NotSupportedException(ProjectResources.ErrorReadingFile.FormatCurrentCulture(fileName), ex);
			}
		}
	}

	[DebuggerDisplay("{Name}")]
	public class MohidProjectAtmosphereProperty
	{
		/// <summary>
		/// Defaults are a constant value, no time series, data column 2 and HDF output on;
		/// TimeSeriesFileName stays null until a file sets it.
		/// </summary>
		public MohidProjectAtmosphereProperty(MohidProjectDomain domain, string name, string units, string description)
		{
			this.Name = name;
			this.Units = units;
			this.Description = description;

			this.RemainConstant = true;
			this.UseTimeSeries = false;
			this.TimeSeriesDataColumn = 2;
			this.OutputHdf = true;
		}

		public string Name { get; set; }

		public string Description { get; set; }

		public string Units { get; set; }

		public bool RemainConstant { get; set; }

		public bool OutputHdf { get; set; }

		public bool UseTimeSeries { get; set; }

		public string TimeSeriesFileName { get; set; }

		public int TimeSeriesDataColumn { get; set; }
	}
}
