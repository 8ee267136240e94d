// Plain stand-in of the forecasting platform.
namespace Suez.Em2s.Configuration.Services
{
    /// <summary>A property listed in a form, with the group heading it falls under (null when none).</summary>
    public record FormField(string PropertyName, bool Visible, bool ReadOnly, string Group);
}
