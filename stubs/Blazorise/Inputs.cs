// Part of the replacement for Blazorise 0.9 (not served here): the input components. Each raises its
// change callback, then lets the Validation around it check the new value.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise
{
    public abstract class BaseInput<TValue> : BaseComponent
    {
        protected TValue CurrentValue { get; set; }

        [CascadingParameter] public Validation ParentValidation { get; set; }
        [Parameter] public bool Disabled { get; set; }
        [Parameter] public bool ReadOnly { get; set; }

        protected abstract TValue Value { get; }
        protected abstract Expression<Func<TValue>> ValueExpression { get; }

        protected override void OnParametersSet()
        {
            CurrentValue = Value;
            ParentValidation?.Attach(() => CurrentValue, ValueExpression);
        }

        /// <summary>
        /// Only the error state adds a class in this stub (is-invalid), whereas Blazorise also
        /// marks a passed check with is-valid.
        /// </summary>
        protected string InputClass(string cssClass)
            => ClassNames(cssClass, ParentValidation?.Status == ValidationStatus.Error ? "is-invalid" : null);

        protected async Task ChangeValue(TValue value, EventCallback<TValue> changed)
        {
            CurrentValue = value;
            await changed.InvokeAsync(value);
            ParentValidation?.InputChanged();
        }
    }

    public class TextEdit : BaseInput<string>
    {
        [Inject] public BlazoriseOptions Options { get; set; }

        [Parameter] public string Text { get; set; }
        [Parameter] public EventCallback<string> TextChanged { get; set; }
        [Parameter] public Expression<Func<string>> TextExpression { get; set; }
        [Parameter] public string Placeholder { get; set; }
        [Parameter] public RenderFragment Feedback { get; set; }
        /// <summary>
        /// DelayTextOnKeyPress and its interval are never read in this stub, so every change is
        /// passed on at once, unlike Blazorise, which holds text updates back for the interval
        /// while the user types.
        /// </summary>
        [Parameter] public bool DelayTextOnKeyPress { get; set; }
        [Parameter] public int DelayTextOnKeyPressInterval { get; set; }

        protected override string Value => Text;
        protected override Expression<Func<string>> ValueExpression => TextExpression;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "input");
            builder.AddMultipleAttributes(1, Attributes);
            builder.AddAttribute(2, "type", "text");
            builder.AddAttribute(3, "class", InputClass("form-control"));
            builder.AddAttribute(4, "style", Style);
            builder.AddAttribute(5, "value", Text);
            builder.AddAttribute(6, "placeholder", Placeholder);
            builder.AddAttribute(7, "disabled", Disabled);
            builder.AddAttribute(8, "readonly", ReadOnly);
            builder.AddAttribute(9, Options.ChangeTextOnKeyPress ? "oninput" : "onchange",
                EventCallback.Factory.Create<ChangeEventArgs>(this, e => ChangeValue(e.Value?.ToString(), TextChanged)));
            builder.CloseElement();
            builder.AddContent(10, Feedback);
        }
    }

    public class Check<TValue> : BaseInput<TValue>
    {
        [Parameter] public TValue Checked { get; set; }
        [Parameter] public EventCallback<TValue> CheckedChanged { get; set; }
        [Parameter] public Expression<Func<TValue>> CheckedExpression { get; set; }

        protected override TValue Value => Checked;
        protected override Expression<Func<TValue>> ValueExpression => CheckedExpression;
        protected override string Tag => "label";
        protected override string CssClass => "form-check";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            OpenRoot(builder);
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "checkbox");
            builder.AddAttribute(6, "class", "form-check-input");
            builder.AddAttribute(7, "checked", Checked);
            builder.AddAttribute(8, "disabled", Disabled);
            builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => ChangeValue((TValue)Convert.ChangeType(e.Value, typeof(TValue)), CheckedChanged)));
            builder.CloseElement();
            builder.AddContent(10, ChildContent);
            builder.CloseElement();
        }
    }

    public class Select<TValue> : BaseInput<TValue>
    {
        [Parameter] public TValue SelectedValue { get; set; }
        [Parameter] public EventCallback<TValue> SelectedValueChanged { get; set; }
        [Parameter] public Expression<Func<TValue>> SelectedValueExpression { get; set; }

        protected override TValue Value => SelectedValue;
        protected override Expression<Func<TValue>> ValueExpression => SelectedValueExpression;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "select");
            builder.AddMultipleAttributes(1, Attributes);
            builder.AddAttribute(2, "class", InputClass("form-control"));
            builder.AddAttribute(3, "value", SelectedValue?.ToString());
            builder.AddAttribute(4, "disabled", Disabled);
            builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => ChangeValue((TValue)Convert.ChangeType(e.Value?.ToString(), typeof(TValue)), SelectedValueChanged)));
            builder.AddContent(6, ChildContent);
            builder.CloseElement();
        }
    }

    public class SelectItem<TValue> : BaseComponent
    {
        [Parameter] public TValue Value { get; set; }
        protected override string Tag => "option";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "option");
            builder.AddAttribute(1, "value", Value?.ToString());
            builder.AddContent(2, ChildContent);
            builder.CloseElement();
        }
    }
}
