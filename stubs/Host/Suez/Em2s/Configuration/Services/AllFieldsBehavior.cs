// Plain stand-in of the forecasting platform.
namespace Suez.Em2s.Configuration.Services
{
    /// <summary>What a form does with the fields it does not list.</summary>
    public enum AllFieldsBehavior
    {
        Hide
    }
}
