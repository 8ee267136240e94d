using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace BriraTra.Selnoren.Mohid.Project
{
    /// <summary>
    /// A "KEYWORD : value" line of a data file. Several values are separated by spaces and
    /// numbers use the invariant culture.
    /// </summary>
    [DebuggerDisplay("{Name} : {StringValue}")]
    public class MohidDataFileAttribute : MohidDataFileItem
    {
        #region Fields

        // Text before and after the ':' as read, spacing included, so a line whose value is not
        // written again is saved as it was read.
        private readonly string nameText;
        private string valueText;

        #endregion

        /// <summary>
        /// Creates a new keyword, with an empty value, written as "NAME : value".
        /// </summary>
        public MohidDataFileAttribute(string name)
            : this(name + " ", string.Empty)
        {
        }

        /// <summary>
        /// Creates a keyword from the text before and after the ':' of a line.
        /// </summary>
        public MohidDataFileAttribute(string name, string value)
        {
            nameText = name;
            valueText = value;
            Name = name.Trim();
        }

        #region Public Properties

        public string Name
        {
            get;
            private set;
        }

        public string StringValue
        {
            get { return valueText.Trim(); }

            // A written value replaces the whole text after the ':', keeping the keyword part
            // and its alignment.
            set { valueText = " " + value; }
        }

        #endregion

        #region Public Methods

        public double GetDoubleValue()
        {
            return double.Parse(StringValue, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public int GetIntValue()
        {
            return int.Parse(StringValue, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public bool GetBooleanValue()
        {
            // Booleans are stored as 1 (true) or 0 (false); any other value is rejected.
            switch (GetIntValue())
            {
                case 0:
                    return false;
                case 1:
                    return true;
                default:
                    throw new FormatException();
            }
        }

        public DateTime GetTimeValue()
        {
            // The converter expects the six parts separated by single spaces.
            var parts = StringValue.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

            return MohidConverter.FromMohidTime(string.Join(" ", parts));
        }

        public void SetValue(params double[] values)
        {
            StringValue = string.Join(" ", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }

        public void SetValue(params int[] values)
        {
            StringValue = string.Join(" ", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }

        public void SetValue(bool value)
        {
            StringValue = value ? "1" : "0";
        }

        public void SetValue(DateTime value)
        {
            StringValue = MohidConverter.ToMohidTime(value);
        }

        #endregion

        #region Internal Methods

        internal override string[] GetContent()
        {
            return new[] { nameText + ":" + valueText };
        }

        #endregion
    }
}
