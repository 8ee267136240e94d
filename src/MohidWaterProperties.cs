/*
 * Holds the configuration for seven water properties. The constructor creates each one with a name
 * from the resources and its variable type. It uses MohidWaterPropertyT90 for the two T90 entries
 * so they carry a T90Method. AllProperties lets callers treat all seven the same way.
 */
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using System.Runtime.Serialization;

namespace BriraTra.Selnoren.Mohid
{
  [DataContract(Namespace = Consts.DataContractNamespace)]
  [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidWaterProperties))]
  public class MohidWaterProperties
  {
    #region Constructors

    public MohidWaterProperties()
    {
      // Name is copied from the resource text when the object is built and is then persisted as
      // data, so a stored configuration keeps the text it had at creation.
      Salinity = new MohidWaterProperty(MohidResources.Salinity, MohidVariableType.Salinity);
      Temperature = new MohidWaterProperty(MohidResources.Temperature, MohidVariableType.Temperature);
      CohesiveSediments = new MohidWaterProperty(MohidResources.CohesiveSediments, MohidVariableType.CohesiveSediments);
      FecalColiforms = new MohidWaterProperty(MohidResources.FecalColiforms, MohidVariableType.FecalColiforms);
      EscherichiaColi = new MohidWaterProperty(MohidResources.EscherichiaColi, MohidVariableType.EscherichiaColi);
      // These two use the subclass so that T90Method is available; their VariableType also makes
      // IsT90 return true.
      T90FecalColiforms = new MohidWaterPropertyT90(MohidResources.T90FecalColiforms, MohidVariableType.T90FecalColiforms);
      T90EscherichiaColi = new MohidWaterPropertyT90(MohidResources.T90EscherichiaColi, MohidVariableType.T90EscherichiaColi);
    }

    #endregion Constructors

    /// <summary>
    /// Returns a new array on each read in a fixed order, from Salinity to T90EscherichiaColi. The
    /// entries are the live objects, so edits made through the array change the configuration. A
    /// property set to null appears as null.
    /// </summary>
    public MohidWaterProperty[] AllProperties { get { return new MohidWaterProperty[] { Salinity, Temperature, CohesiveSediments, FecalColiforms, EscherichiaColi, T90FecalColiforms, T90EscherichiaColi }; } }

    #region Properties
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Salinity))]
    public MohidWaterProperty Salinity { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Temperature))]
    public MohidWaterProperty Temperature { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.CohesiveSediments))]
    public MohidWaterProperty CohesiveSediments { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.FecalColiforms))]
    public MohidWaterProperty FecalColiforms { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.EscherichiaColi))]
    public MohidWaterProperty EscherichiaColi { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.T90FecalColiforms))]
    public MohidWaterPropertyT90 T90FecalColiforms { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.T90EscherichiaColi))]
    public MohidWaterPropertyT90 T90EscherichiaColi { get; set; }

    #endregion Properties
  }
}
