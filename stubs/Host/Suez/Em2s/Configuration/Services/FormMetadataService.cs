// Plain stand-in of the forecasting platform.
namespace Suez.Em2s.Configuration.Services
{
    /// <summary>Keeps the forms described, in the order started.</summary>
    public class FormMetadataService : IFormMetadataService
    {
        private readonly List<FormMetadata> forms = [];

        public IReadOnlyList<FormMetadata> Forms => forms;

        public TypeFormBuilder<T> ForType<T>(AllFieldsBehavior behavior)
        {
            var form = new TypeFormBuilder<T>(behavior);
            forms.Add(form);
            return form;
        }
    }
}
