// Plain stand-in of the forecasting platform.
using System.Xml.Linq;

namespace OndeoSystems.Influx
{
    /// <summary>Writing values to XML elements.</summary>
    public static class XElementExtensions
    {
        /// <summary>
        /// Sets the attribute to the value in XML form (as read back by the XAttribute casts);
        /// a null value leaves no attribute.
        /// </summary>
        public static void AddAttribute(this XElement element, string name, object value) =>
            element.SetAttributeValue(name, value);
    }
}
