// Plain stand-in of the forecasting platform.
using System.Linq.Expressions;

namespace Suez.Em2s.Configuration.Services
{
    /// <summary>Lists the fields of the form of <typeparamref name="T"/>.</summary>
    public class TypeFormBuilder<T> : FormMetadata
    {
        private string group;

        public TypeFormBuilder(AllFieldsBehavior allFieldsBehavior)
            : base(typeof(T), allFieldsBehavior)
        {
        }

        public TypeFormBuilder<T> Show<TProperty>(Expression<Func<T, TProperty>> property) => Add(property, true, false);

        public TypeFormBuilder<T> ShowReadOnly<TProperty>(Expression<Func<T, TProperty>> property) => Add(property, true, true);

        public TypeFormBuilder<T> Hide<TProperty>(Expression<Func<T, TProperty>> property) => Add(property, false, false);

        /// <summary>Puts the fields listed until <see cref="EndGroup"/> under the heading.</summary>
        public TypeFormBuilder<T> BeginGroup(string title)
        {
            group = title;
            return this;
        }

        public TypeFormBuilder<T> EndGroup()
        {
            group = null;
            return this;
        }

        private TypeFormBuilder<T> Add(LambdaExpression property, bool visible, bool readOnly)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            Fields.Add(new FormField(((MemberExpression)body).Member.Name, visible, readOnly, group));
            return this;
        }
    }
}
