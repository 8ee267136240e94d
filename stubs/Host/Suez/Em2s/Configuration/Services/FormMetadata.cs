// Plain stand-in of the forecasting platform.
namespace Suez.Em2s.Configuration.Services
{
    /// <summary>The configurator form of a type: its fields in the order listed.</summary>
    public abstract class FormMetadata
    {
        protected FormMetadata(Type type, AllFieldsBehavior allFieldsBehavior)
        {
            Type = type;
            AllFieldsBehavior = allFieldsBehavior;
        }

        public Type Type { get; }

        public AllFieldsBehavior AllFieldsBehavior { get; }

        public List<FormField> Fields { get; } = [];
    }
}
