/*
 * Describes a discharge point and the concentrations it carries, built from one section of either
 * a Eulerian discharge data file or a Lagrangian data file. Both factories start from the same
 * defaults and read the discharge's own attributes. They then walk its property sections and
 * update the five fixed properties matched by name. Flow and each property count as a time series
 * only when a positive data column and a non-blank file name are both present; otherwise they are
 * constant.
 */
using OndeoSystems.Em2s;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml.XPath;

namespace BriraTra.Selnoren.Mohid.Project
{
	[DebuggerDisplay("{Name}")]
	public class MohidProjectDischarge
	{
		/// <summary>
		/// Private, so instances come only from the two factories; every discharge starts with five
		/// properties holding default values, constant flow and a uniform Eulerian level.
		/// </summary>
		private MohidProjectDischarge()
		{
			this.FlowInputType = MohidDischargeInputDataType.Constant;
			this.EulerianDischargeLevel = MohidDischargeLevel.Uniform;

			this.LagrangianDepth = 0;
			// Sixty minutes equals the 3600-second TVOL200 fallback used by the Lagrangian
			// factory.
			this.LagrangianDilutionTimeMinutes = 60;
			this.LagrangianSurfaceEmission = true;

			this.IsBypass = false;

			this.Salinity = new MohidProjectDischargeProperty("salinity", "PSU", "---", 0.1);
			this.Temperature = new MohidProjectDischargeProperty("temperature", "ºC", "---", 20.0);
			this.CohesiveSediments = new MohidProjectDischargeProperty("cohesive sediment", "mg/L", "---", 15.0);
			this.EscherichiaColi = new MohidProjectDischargeProperty("escherichia coli", "MPN/100ml", "---", 0);
			this.FecalColiforms = new MohidProjectDischargeProperty("fecal coliforms", "MPN/100ml", "---", 0);
		}

		public string Name { get; set; }
		public double X { get; set; }
		public double Y { get; set; }
		public MohidDischargeLevel EulerianDischargeLevel { get; set; }
		public double LagrangianDepth { get; set; }
		public int LagrangianDilutionTimeMinutes { get; set; }
		public bool LagrangianSurfaceEmission { get; set; }

		public MohidDischargeInputDataType FlowInputType { get; set; }
		public double FlowDefaultValue { get; set; }
		public string FlowTimeSeriesFileName { get; set; }
		public int FlowTimeSeriesDataColumn { get; set; }

		public MohidProjectDischargeProperty Salinity { get; private set; }
		public MohidProjectDischargeProperty Temperature { get; private set; }
		public MohidProjectDischargeProperty CohesiveSediments { get; private set; }
		public MohidProjectDischargeProperty FecalColiforms { get; private set; }
		public MohidProjectDischargeProperty EscherichiaColi { get; private set; }

		public MohidProjectDischargeProperty[] AllProperties
		{
			get
			{
				return new MohidProjectDischargeProperty[] { this.Salinity, this.Temperature, this.CohesiveSediments, this.EscherichiaColi, this.FecalColiforms };
			}
		}

		public bool IsBypass { get; set; }
		/// <summary>
		/// Bypass level indicates if this bypass is a 3D structure (value -99) or if is a 2D structure (value a integer number indicating the layer layer that this bypass applies)
		/// </summary>
		public int BypassLevel { get; set; }
		public int BypassCellI { get; set; }
		public int BypassCellJ { get; set; }
		public int BypassCellK { get; set; }
		/// <summary>
		/// BypassI indicates the i direction of the bypass. Can be YES (1) or NO (0).
		/// </summary>
		public int BypassI { get; set; }
		/// <summary>
		/// BypassJ indicates the J direction of the bypass. Can be YES (1) or NO (0).
		/// </summary>
		public int BypassJ { get; set; }
		/// <summary>
		/// BypassK indicates the K direction of the bypass. Can be YES (1) or NO (0).
		/// </summary>
		public int BypassK { get; set; }
		/// <summary>
		/// Specifies to which side the water is transfered (e.g. 3 - South).
		/// </summary>
		public int BypassSide { get; set; }


		public static MohidProjectDischarge CreateFromDischargeDataFile(MohidDataFileSection section)
		{
			var discharge = new MohidProjectDischarge();
			discharge.Name = section.GetAttribute("NAME").StringValue;
			discharge.IsBypass = section.GetAttributeValue("BYPASS_ON", false);
			// Location fields are read only for ordinary discharges, and cell and direction fields
			// only for bypasses; the other group keeps its defaults, zero for coordinates and
			// cells.
			if (!discharge.IsBypass)
			{
				discharge.X = section.GetAttributeValue("COORD_X", 0.0);
				discharge.Y = section.GetAttributeValue("COORD_Y", 0.0);
				discharge.EulerianDischargeLevel = section.GetAttributeValue("VERTICAL_DISCHARGE", MohidDischargeLevel.Uniform);
			}
			else
			{
				discharge.BypassCellI = section.GetAttributeValue("I_CELL", 0);
				discharge.BypassCellJ = section.GetAttributeValue("J_CELL", 0);
				discharge.BypassCellK = section.GetAttributeValue("K_CELL", 0);
				discharge.BypassI = section.GetAttributeValue("BYPASS_I", 0);
				discharge.BypassJ = section.GetAttributeValue("BYPASS_J", 0);
				discharge.BypassK = section.GetAttributeValue("BYPASS_K", 0);
				discharge.BypassSide = section.GetAttributeValue("BYPASS_SIDE", 0);

			}
			discharge.FlowDefaultValue = section.GetAttributeValue("DEFAULT_FLOW_VALUE", 0.0);
			discharge.FlowTimeSeriesDataColumn = section.GetAttributeValue("FLOW_COLUMN", 0);
			discharge.FlowTimeSeriesFileName = section.GetAttributeValue("DATA_BASE_FILE", string.Empty);
			// For example, FLOW_COLUMN 3 with DATA_BASE_FILE flow.dat gives TimeSeries, while
			// column 0 or a blank file name gives Constant even if the other is set.
			discharge.FlowInputType = (discharge.FlowTimeSeriesDataColumn > 0 && !string.IsNullOrWhiteSpace(discharge.FlowTimeSeriesFileName)) ?
				MohidDischargeInputDataType.TimeSeries :
				MohidDischargeInputDataType.Constant;

			var propertySections = section.GetSections("property");
			foreach (var propertySection in propertySections)
			{
				string propertyName = propertySection.GetAttribute("NAME").StringValue;
				// Unlike the atmosphere reader, a property name outside the five known ones,
				// compared ignoring case, makes Single throw InvalidOperationException.
				MohidProjectDischargeProperty dischargeProperty = discharge.AllProperties.Single(c => c.Name.Equals(propertyName, System.StringComparison.InvariantCultureIgnoreCase));
				dischargeProperty.Units = propertySection.GetAttributeValue("UNITS", dischargeProperty.Units);
				dischargeProperty.Description = propertySection.GetAttributeValue("DESCRIPTION", dischargeProperty.Description);
				dischargeProperty.DefaultValue = propertySection.GetAttributeValue("DEFAULTVALUE", dischargeProperty.DefaultValue);
				// Column and file name fall back to 0 and empty, not to the property's current
				// values.
				dischargeProperty.TimeSeriesDataColumn = propertySection.GetAttributeValue("TIME_SERIE_COLUMN", 0);
				dischargeProperty.TimeSeriesFileName = propertySection.GetAttributeValue("FILENAME", string.Empty);
				dischargeProperty.InputType = (dischargeProperty.TimeSeriesDataColumn > 0 && !string.IsNullOrWhiteSpace(dischargeProperty.TimeSeriesFileName)) ?
					MohidDischargeInputDataType.TimeSeries :
					MohidDischargeInputDataType.Constant;
			}

			return discharge;
		}

		/// <summary>
		/// A Lagrangian origin supplies a name, depth, dilution time, emission flag and position;
		/// flow and bypass fields keep their defaults.
		/// </summary>
		public static MohidProjectDischarge CreateFromLagrangianDataFile(MohidDataFileSection section)
		{
			var discharge = new MohidProjectDischarge();
			discharge.Name = section.GetAttribute("ORIGIN_NAME").StringValue;
			discharge.LagrangianDepth = section.GetAttributeValue("DEPTH_METERS", 0.0);
			// TVOL200 is in seconds, and the cast truncates to whole minutes: 5430 s is 90.5
			// minutes and becomes 90, and the 3600 s fallback gives 60.
			discharge.LagrangianDilutionTimeMinutes = (int)TimeSpan.FromSeconds(section.GetAttributeValue("TVOL200", 60.0 * 60.0)).TotalMinutes;
			discharge.LagrangianSurfaceEmission = section.GetAttributeValue("SURFACE_EMISSION", true);
			string positionCoordinates = section.GetAttributeValue("POSITION_COORDINATES", string.Empty);
			if (!string.IsNullOrEmpty(positionCoordinates))
			{
				// Coordinates are X then Y, split on one space and parsed with invariant culture,
				// so '12.5 40.2' gives X 12.5 and Y 40.2. Fewer than two parts, or an empty part
				// from a double space, makes this throw.
				string[] parts = positionCoordinates.Split(' ');
				discharge.X = double.Parse(parts[0], CultureInfo.InvariantCulture);
				discharge.Y = double.Parse(parts[1], CultureInfo.InvariantCulture);
			}

			var propertySections = section.GetSections("property");
			foreach (var propertySection in propertySections)
			{
				string propertyName = propertySection.GetAttribute("NAME").StringValue;
				MohidProjectDischargeProperty dischargeProperty = discharge.AllProperties.Single(c => c.Name.Equals(propertyName, System.StringComparison.InvariantCultureIgnoreCase));
				dischargeProperty.Units = propertySection.GetAttributeValue("UNITS", dischargeProperty.Units);
				dischargeProperty.Description = propertySection.GetAttributeValue("DESCRIPTION", dischargeProperty.Description);
				// Here CONCENTRATION gives the constant value instead of DEFAULTVALUE.
				dischargeProperty.DefaultValue = propertySection.GetAttributeValue("CONCENTRATION", dischargeProperty.DefaultValue);
				// Column and file name are not read in this factory, so they keep their
				// constructor values of 0 and null, and InputType resolves to Constant.
				dischargeProperty.InputType = (dischargeProperty.TimeSeriesDataColumn > 0 && !string.IsNullOrWhiteSpace(dischargeProperty.TimeSeriesFileName)) ?
					MohidDischargeInputDataType.TimeSeries :
					MohidDischargeInputDataType.Constant;
			}

			return discharge;
		}
	}

	public class MohidProjectDischargeProperty
	{
		/// <summary>
		/// InputType starts as Constant, and the time-series column and file stay 0 and null until
		/// a reader sets them.
		/// </summary>
		public MohidProjectDischargeProperty(string name, string units, string description, double defaultValue)
		{
			this.Name = name;
			this.Description = description;
			this.Units = units;
			this.DefaultValue = defaultValue;
			this.InputType = MohidDischargeInputDataType.Constant;
		}

		/// <summary>
		/// Fixed at construction; both readers match section names against it ignoring case.
		/// </summary>
		public string Name { get; private set; }
		public string Description { get; set; }
		public string Units { get; set; }
		public double DefaultValue { get; set; }
		public MohidDischargeInputDataType InputType { get; set; }
		public string TimeSeriesFileName { get; set; }
		public int TimeSeriesDataColumn { get; set; }
	}
}
