// Part of the replacement for Blazorise 0.9 (not served here): validation. A Validation checks the
// input inside it with its Validator, or else with the data-annotation attributes of the property
// that the input's bound expression names, on that expression's own object.
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise
{
    public class ValidatorEventArgs : EventArgs
    {
        public ValidatorEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
        public ValidationStatus Status { get; set; }
        public string ErrorText { get; set; }
    }

    public static class ValidationRule
    {
        private static readonly System.Text.RegularExpressions.Regex EmailRegex = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static void IsNotEmpty(ValidatorEventArgs e)
            => e.Status = string.IsNullOrWhiteSpace(e.Value?.ToString()) ? ValidationStatus.Error : ValidationStatus.Success;

        public static void IsEmail(ValidatorEventArgs e)
            => e.Status = EmailRegex.IsMatch(e.Value?.ToString() ?? "") ? ValidationStatus.Success : ValidationStatus.Error;
    }

    public class Validations : BaseComponent
    {
        private readonly List<Validation> validations = new();

        [Parameter] public object Model { get; set; }
        [Parameter] public ValidationMode Mode { get; set; }
        /// <summary>
        /// ValidateOnLoad is never read in this stub, so no check runs until an input changes or
        /// ValidateAll is called, unlike Blazorise, whose validations check their inputs on load
        /// when it is true.
        /// </summary>
        [Parameter] public bool ValidateOnLoad { get; set; } = true;

        internal void Add(Validation validation) => validations.Add(validation);
        internal void Remove(Validation validation) => validations.Remove(validation);

        /// <summary>
        /// Checks every Validation inside and returns whether all of them pass.
        /// </summary>
        public bool ValidateAll()
            => validations.ToList().Aggregate(true, (valid, validation) => validation.Validate() && valid);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<Validations>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "IsFixed", true);
            builder.AddAttribute(3, "ChildContent", ChildContent);
            builder.CloseComponent();
        }
    }

    public class Validation : ComponentBase, IDisposable
    {
        private Func<object> value;
        private LambdaExpression expression;

        [CascadingParameter] public Validations ParentValidations { get; set; }
        [Parameter] public Action<ValidatorEventArgs> Validator { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        public ValidationStatus Status { get; private set; }
        public string ErrorText { get; private set; }

        protected override void OnInitialized() => ParentValidations?.Add(this);

        internal void Attach(Func<object> value, LambdaExpression expression)
        {
            this.value = value;
            this.expression = expression;
        }

        internal void InputChanged()
        {
            if ((ParentValidations?.Mode ?? ValidationMode.Auto) == ValidationMode.Auto)
                Validate();
        }

        public bool Validate()
        {
            Status = ValidationStatus.None;
            ErrorText = null;
            if (Validator != null)
            {
                var args = new ValidatorEventArgs(value?.Invoke());
                Validator(args);
                (Status, ErrorText) = (args.Status, args.ErrorText);
            }
            else if (expression?.Body is MemberExpression member && member.Expression != null)
            {
                var owner = Expression.Lambda(member.Expression).Compile().DynamicInvoke();
                var results = new List<ValidationResult>();
                var valid = System.ComponentModel.DataAnnotations.Validator.TryValidateProperty(owner.GetType().GetProperty(member.Member.Name)?.GetValue(owner),
                    new ValidationContext(owner) { MemberName = member.Member.Name }, results);
                Status = valid ? ValidationStatus.Success : ValidationStatus.Error;
                ErrorText = results.FirstOrDefault()?.ErrorMessage;
            }

            StateHasChanged();
            return Status != ValidationStatus.Error;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<Validation>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "ChildContent", ChildContent);
            builder.CloseComponent();
        }

        public void Dispose() => ParentValidations?.Remove(this);
    }

    /// <summary>
    /// Shows its content, or else the error text, while the input of its Validation is invalid.
    /// </summary>
    public class ValidationError : BaseComponent
    {
        [CascadingParameter] public Validation Validation { get; set; }
        protected override string CssClass => "invalid-feedback d-block";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Validation?.Status != ValidationStatus.Error)
                return;
            OpenRoot(builder);
            if (ChildContent != null)
                builder.AddContent(4, ChildContent);
            else
                builder.AddContent(5, Validation.ErrorText);
            builder.CloseElement();
        }
    }
}
