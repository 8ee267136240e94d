// Plain stand-in of the forecasting platform.
using System.Runtime.Serialization;

namespace OndeoSystems.Influx
{
    /// <summary>A period of a number of units, shifted by an offset.</summary>
    [DataContract]
    public class PeriodSpan
    {
        public PeriodSpan(int count, PeriodSpanUnit unit)
        {
            Count = count;
            Unit = unit;
        }

        [DataMember]
        public int Count { get; private set; }

        [DataMember]
        public PeriodSpanUnit Unit { get; private set; }

        /// <summary>Gets or sets the shift of the period's start; zero by default.</summary>
        [DataMember]
        public TimeSpan Offset { get; set; }

        /// <summary>Gets the length of the period.</summary>
        public TimeSpan TimeSpan => Unit switch
        {
            PeriodSpanUnit.Hour => TimeSpan.FromHours(Count),
            _ => throw new NotSupportedException(Unit.ToString())
        };
    }
}
