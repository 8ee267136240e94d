/*
 * Groups the five offshore forcing inputs, each a MohidOffshoreForcingInputDouble with a fallback
 * value and an optional time series. The constructor creates all five so none starts null, and
 * AllInputs exposes them under readable labels so callers can loop over them.
 */
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace BriraTra.Selnoren.Mohid
{
  [DataContract(Namespace = Consts.DataContractNamespace)]
  [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidOffshoreInputs))]
  public class MohidOffshoreInputs
  {
    public MohidOffshoreInputs()
    {
      // Velocity and water level keep a DefaultValue of 0; only salinity and temperature get
      // non-zero fallbacks.
      WaterVelocityU = new MohidOffshoreForcingInputDouble();
      WaterVelocityV = new MohidOffshoreForcingInputDouble();
      WaterLevel = new MohidOffshoreForcingInputDouble();
      Salinity = new MohidOffshoreForcingInputDouble() { DefaultValue = 36 };
      Temperature = new MohidOffshoreForcingInputDouble() {  DefaultValue = 20 };
    }

    /// <summary>
    /// A new dictionary is built on every read, so adding or removing keys affects only that copy.
    /// Its values are the same objects the properties hold, and a property set to null shows up as
    /// a null value.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, MohidOffshoreForcingInputDouble> AllInputs { get { return new System.Collections.Generic.Dictionary<string, MohidOffshoreForcingInputDouble> { { "velocity U", WaterVelocityU }, { "velocity V", WaterVelocityV }, { "water level", WaterLevel }, { "salinity", Salinity }, { "temperature", Temperature } }; } }

    /// <summary>
    /// [Required] lets DataAnnotations validation report a null input; the setter itself accepts
    /// null.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [Required]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.WaterVelocityU))]
    public MohidOffshoreForcingInputDouble WaterVelocityU { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [Required]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.WaterVelocityV))]
    public MohidOffshoreForcingInputDouble WaterVelocityV { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [Required]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.WaterLevel))]
    public MohidOffshoreForcingInputDouble WaterLevel { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [Required]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Salinity))]
    public MohidOffshoreForcingInputDouble Salinity { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [Required]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Temperature))]
    public MohidOffshoreForcingInputDouble Temperature { get; set; }
  }
}
