/*
 * A named mixed input of double values whose time series come from its own list of discharge input
 * series. It feeds the base class by turning each entry into a ModelMixedInputTimeSeries built
 * from the entry's data type and series. It also tells the base class not to replace null grid
 * values with the default.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using OndeoSystems.Influx.Entities;

namespace BriraTra.Selnoren.Mohid;

[DataContract(Namespace = "http://schemas.BriraTra.com/mohid/1.0.0")]
[LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.MohidMiscInput))]
public class MohidMiscInput : ModelMixedInputDoubleBase
{
    public MohidMiscInput()
    {
        Inputs = new Collection<MohidDischargeInputSeries>();
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Name))]
    [StringLength(100, MinimumLength = 2)]
    public string Name { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(MohidResources), nameof(MohidResources.Inputs))]
    public Collection<MohidDischargeInputSeries> Inputs { get; set; }

    public bool UseTimeSeries
    {
        get
        {
            // True as soon as at least one series is in the list; an empty list means the input
            // has no time series.
            return Inputs.Count > 0;
        }
    }

    /// <summary>
    /// The projection is lazy, so every time the base class reads it, it sees the current contents
    /// of Inputs.
    /// </summary>
    protected override IEnumerable<ModelMixedInputTimeSeries> InputCollection => Inputs.Select(i => new ModelMixedInputTimeSeries(i.InputDataType, i.TimeSeries));

    protected override bool ReplaceGridNullValuesByDefault => false;
}
