/*
 * Holds a user-editable, serializable copy of a discharge: its location, flow, Eulerian or
 * Lagrangian settings, time window and five water-quality properties. A discharge is built either
 * with defaults or by converting a MohidDischarge, and the conversion keeps only each mixed
 * input's default scalar value. Each property is held in a UserDischargeProperty, which also maps
 * its variable type to a unit label and a name resolved through MohidEnums. Only members marked
 * DataMember are serialized, so AllProperties, Units and MohidName are computed on each read.
 */
using System;
using System.Runtime.Serialization;
using BriraTra.Selnoren.Mohid.Project;



namespace BriraTra.Selnoren.Mohid.Execution
{
    [DataContract(Namespace = @"http://schemas.sample-vendor.example/mohid/1.0.0")]
    public class UserDischarge
    {
        /// <summary>
        /// DataContractSerializer does not run constructors, so these defaults and the property
        /// initializers apply only to objects built in code, not to deserialized ones.
        /// </summary>
        public UserDischarge() : base()
        {
            // Valeurs par défaut pour tout ;
            this.EulerianDischargeLevel = MohidDischargeLevel.Top;
            this.Salinity = new UserDischargeProperty(MohidVariableType.Salinity, 1e-1);
            this.Temperature = new UserDischargeProperty(MohidVariableType.Temperature, 20);
            this.CohesiveSediments = new UserDischargeProperty(MohidVariableType.CohesiveSediments, 15);
            this.EscherichiaColi = new UserDischargeProperty(MohidVariableType.EscherichiaColi, 0);
            this.FecalColiforms = new UserDischargeProperty(MohidVariableType.FecalColiforms, 0);
            this.Flow = 0;

            // Runs after the initializers, so true here wins over the false initializer on
            // LagrangianSurfaceEmission.
            this.EulerianDischargeLevel = MohidDischargeLevel.Uniform;
            this.LagrangianDepth = 0;
            this.LagrangianDilutionTimeMinutes = 60;
            this.LagrangianSurfaceEmission = true;
            this.StartTime = OndeoSystems.Em2s.DateTimeHelper.UtcNowInSeconds;
            this.EndTime = OndeoSystems.Em2s.DateTimeHelper.UtcNowInSeconds;
        }

        
        /// <summary>
        /// Chains to the default constructor first, so a discharge that matches neither pattern
        /// below keeps the default level and Lagrangian values.
        /// </summary>
        public UserDischarge(MohidDischarge mohidDischarge) : this()
        {
            // Infos specifiques eulerien / lagrangien
            if (mohidDischarge is MohidEulerianDischarge e)
            {
                this.EulerianDischargeLevel = e.DischargeLevel;
            }

            // Checked independently of the Eulerian test, so a type matching both would copy both
            // sets of fields.
            if (mohidDischarge is MohidLagrangianDischarge l)
            {
                this.LagrangianDepth = l.Depth;
                this.LagrangianDilutionTimeMinutes = l.DilutionTimeMinutes;
                this.LagrangianSurfaceEmission = l.SurfaceEmission;
            }

            // Conversion des autres proprietes
            this.Name = mohidDischarge.Name;
            this.X = mohidDischarge.X;
            this.Y = mohidDischarge.Y;
            // The cast requires Flow to be this mixed-input type at runtime, otherwise an
            // InvalidCastException is thrown; only the default scalar is kept, not any time
            // series.
            this.Flow = ((OndeoSystems.Influx.Entities.ModelMixedInput<double, OndeoSystems.Em2s.TimeSeries.SpatialField>)mohidDischarge.Flow).DefaultValue;

            // A discharge with no constant flow can still be active through its time series; for
            // example Flow 0 with UseTimeSeries false gives disabled, while Flow 0.5 gives enabled
            // either way.
            this.IsEnabled = (this.Flow > 0.0 || mohidDischarge.Flow.UseTimeSeries);

            // These replace the default properties set by the chained constructor.
            this.Salinity = new UserDischargeProperty(mohidDischarge.Salinity);
            this.Temperature = new UserDischargeProperty(mohidDischarge.Temperature);
            this.CohesiveSediments = new UserDischargeProperty(mohidDischarge.CohesiveSediments);
            this.EscherichiaColi = new UserDischargeProperty(mohidDischarge.EscherichiaColi);
            this.FecalColiforms = new UserDischargeProperty(mohidDischarge.FecalColiforms);
        }



        [DataMember()]
        public bool OverrideDefaultSetting { get; set; } = false;
        [DataMember()]
        public bool IsEnabled { get; set; } = false;

        [DataMember()]
        public string Name { get; set; }

        [DataMember()]
        public double X { get; set; }
        [DataMember()]
        public double Y { get; set; }

        [DataMember()]
        public BriraTra.Selnoren.Mohid.Project.MohidDischargeLevel EulerianDischargeLevel { get; set; }

        [DataMember()]
        public double LagrangianDepth { get; set; } = 0.0;
        [DataMember()]
        public bool LagrangianSurfaceEmission { get; set; } = false;
        [DataMember()]
        public int LagrangianDilutionTimeMinutes { get; set; } = 0;

        [DataMember()]
        public double Flow { get; set; }

        [DataMember()]
        public bool UseTimeWindow { get; set; } = false;

        [DataMember()]
        public System.DateTime StartTime { get; set; }

        [DataMember()]
        public System.DateTime EndTime { get; set; }

        // Proprietes
        [DataMember()]
        public UserDischargeProperty Salinity { get; set; }
        [DataMember()]
        public UserDischargeProperty Temperature { get; set; }
        [DataMember()]
        public UserDischargeProperty CohesiveSediments { get; set; }
        [DataMember()]
        public UserDischargeProperty FecalColiforms { get; set; }
        [DataMember()]
        public UserDischargeProperty EscherichiaColi { get; set; }

        /// <summary>
        /// Builds a new array on every read, so edits to the array itself are not kept; the order
        /// lists EscherichiaColi before FecalColiforms.
        /// </summary>
        public UserDischargeProperty[] AllProperties => new[] { this.Salinity, this.Temperature, this.CohesiveSediments, this.EscherichiaColi, this.FecalColiforms };
    }

    [DataContract(Namespace = @"http://schemas.sample-vendor.example/mohid/1.0.0")]
    public class UserDischargeProperty
    {
        public UserDischargeProperty() : base()
        {
        }

        /// <summary>
        /// Used by the default discharge constructor to seed each property with its starting value.
        /// </summary>
        public UserDischargeProperty(MohidVariableType variableType, double value) : this()
        {
            this.VariableType = variableType;
            this.Value = value;
        }

        public UserDischargeProperty(MohidDischargeProperty mohidProperty) : this()
        {
            this.VariableType = mohidProperty.VariableType;
            // Same cast rule as the discharge flow: the value must be this mixed-input type, and
            // only its default scalar is copied.
            this.Value = ((OndeoSystems.Influx.Entities.ModelMixedInput<double, OndeoSystems.Em2s.TimeSeries.SpatialField>)mohidProperty.Value).DefaultValue;
        }


        [DataMember()]
        public MohidVariableType VariableType { get; set; }

        [DataMember()]
        public double Value { get; set; }

        public string Units
        {
            get
            {
                // Both coliform types share one unit label, and any other variable type makes
                // reading Units throw.
                switch (this.VariableType)
                {
                    case MohidVariableType.Salinity:
                        return "PSU";

                    case MohidVariableType.Temperature:
                        return "°C";

                    case MohidVariableType.CohesiveSediments:
                        return "mg/l";

                    case MohidVariableType.FecalColiforms:
                    case MohidVariableType.EscherichiaColi:
                        return "MPN/100ml";

                    default:
                        throw new NotSupportedException(this.VariableType.ToString());
                }
            }
        }

        public string MohidName
        {
            // Not serialized; it is recomputed from VariableType on every read.
            get { return MohidEnums.GetMohidVariableName(this.VariableType); }
        }
    }

}
