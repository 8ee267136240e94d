/*
 * Configures one modelled water property: its name, its variable type, whether spatial data and
 * time series are saved, and a fallback value; MohidWaterPropertyT90 adds a T90Method.
 */
using OndeoSystems.Em2s;
using OndeoSystems.Em2s.Configuration;
using System.Runtime.Serialization;

namespace BriraTra.Selnoren.Mohid
{
  /// <summary>
  /// Configuration of a modelled water property
  /// </summary>
  [DataContract(Namespace = Consts.DataContractNamespace)]
  [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidWaterProperty))]
  public class MohidWaterProperty
  {
    /// <summary>
    /// There is no parameterless constructor, so code that creates properties must supply the name
    /// and variable type.
    /// </summary>
    public MohidWaterProperty(string name, MohidVariableType variableType)
    {
      Name = name;
      VariableType = variableType;
      // Both flags start off and DefaultValue stays 0, so a new property is neither saved
      // spatially nor output as a time series until these are enabled.
      SaveSpatialData = false;
      OutputTimeSeries = false;
    }

    #region Properties
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Name))]
    public string Name { get; set; }

    /// <summary>
    /// A DataMember, so a deserializer that does not run the constructor still restores it.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    public MohidVariableType VariableType { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.SaveSpatialData))]
    public bool SaveSpatialData { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.OutputTimeSeries))]
    public bool OutputTimeSeries { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.DefaultValue))]
    public double DefaultValue { get; set; }

    /// <summary>
    /// Derived from VariableType through MohidEnums.GetMohidVariableName rather than stored.
    /// </summary>
    public string MohidName { get { return MohidEnums.GetMohidVariableName(VariableType); } }
    /// <summary>
    /// Decided by VariableType, not by class, so a base MohidWaterProperty with a T90 variable type
    /// also returns true.
    /// </summary>
    public bool IsT90 { get { return VariableType == MohidVariableType.T90FecalColiforms || VariableType == MohidVariableType.T90EscherichiaColi; } }

    #endregion Properties
  }

  [DataContract(Namespace = Consts.DataContractNamespace)]
  public class MohidWaterPropertyT90 : MohidWaterProperty
  {
    public MohidWaterPropertyT90(string name, MohidVariableType variableType) : base(name, variableType)
    {
      T90Method = 0;
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.T90Method))]
    public int T90Method { get; set; }

    /// <summary>
    /// T90Method starts at 0, so this is false until a non-zero method is chosen. It is independent
    /// of IsT90, which looks only at VariableType.
    /// </summary>
    public bool IsT90Variable { get { return T90Method != 0; } }
  }
}
