// Part of the replacement for Blazorise 0.9 (not served here): the plain HTML components. Each one
// renders its element with its Bootstrap class, passes unmatched attributes on, and renders its
// ChildContent.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise
{
    public abstract class BaseComponent : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public string Style { get; set; }
        [Parameter] public Spacing Margin { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        protected virtual string Tag => "div";
        protected virtual string CssClass => null;

        protected string ClassNames(params object[] more)
            => string.Join(" ", new object[] { CssClass, Class, Margin }.Concat(more).Select(c => c?.ToString()).Where(c => !string.IsNullOrEmpty(c)));

        protected void OpenRoot(RenderTreeBuilder builder, params object[] moreClasses)
        {
            builder.OpenElement(0, Tag);
            builder.AddMultipleAttributes(1, Attributes);
            builder.AddAttribute(2, "class", ClassNames(moreClasses));
            builder.AddAttribute(3, "style", Style);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            OpenRoot(builder);
            builder.AddContent(4, ChildContent);
            builder.CloseElement();
        }
    }

    public class Container : BaseComponent
    {
        [Parameter] public bool Fluid { get; set; }
        protected override string CssClass => Fluid ? "container-fluid" : "container";
    }

    public class Card : BaseComponent { protected override string CssClass => "card"; }
    public class CardHeader : BaseComponent { protected override string CssClass => "card-header"; }
    public class CardTitle : BaseComponent { protected override string Tag => "h5"; protected override string CssClass => "card-title"; }
    public class CardBody : BaseComponent { protected override string CssClass => "card-body"; }
    public class CardFooter : BaseComponent { protected override string CssClass => "card-footer"; }
    public class CardDeck : BaseComponent { protected override string CssClass => "card-deck"; }
    public class Accordion : BaseComponent { protected override string CssClass => "accordion"; }
    public class CollapseHeader : BaseComponent { protected override string CssClass => "card-header"; }
    public class AlertMessage : BaseComponent { protected override string Tag => "strong"; }
    public class AlertDescription : BaseComponent { protected override string Tag => "span"; }
    public class Divider : BaseComponent { protected override string Tag => "hr"; }

    public class CardLink : BaseComponent
    {
        [Parameter] public string Source { get; set; }
        protected override string Tag => "a";
        protected override string CssClass => "card-link";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            OpenRoot(builder);
            builder.AddAttribute(4, "href", Source);
            builder.AddContent(5, ChildContent);
            builder.CloseElement();
        }
    }

    public class Heading : BaseComponent
    {
        [Parameter] public HeadingSize Size { get; set; } = HeadingSize.Is1;
        protected override string Tag => $"h{(int)Size}";
    }

    public class Field : BaseComponent
    {
        [Parameter] public bool Horizontal { get; set; }
        [Parameter] public JustifyContent JustifyContent { get; set; }
        protected override string CssClass => Horizontal ? "form-group row" : "form-group";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            OpenRoot(builder, JustifyContent == JustifyContent.None ? null : $"justify-content-{JustifyContent.ToString().ToLowerInvariant()}");
            builder.AddContent(4, ChildContent);
            builder.CloseElement();
        }
    }

    public class FieldBody : BaseComponent
    {
        [Parameter] public ColumnSizeBuilder ColumnSize { get; set; }
        protected override string CssClass => ColumnSize?.ToString();
    }

    public class FieldLabel : BaseComponent
    {
        [Parameter] public ColumnSizeBuilder ColumnSize { get; set; }
        protected override string Tag => "label";
        protected override string CssClass => $"col-form-label {ColumnSize}";
    }

    public class Buttons : BaseComponent
    {
        [Parameter] public ButtonsRole Role { get; set; }
        [Parameter] public Float Float { get; set; }
        protected override string CssClass => (Role == ButtonsRole.Toolbar ? "btn-toolbar" : "btn-group") + (Float == Float.None ? "" : $" float-{Float.ToString().ToLowerInvariant()}");
    }

    public class Tooltip : BaseComponent
    {
        [Parameter] public string Text { get; set; }
        /// <summary>
        /// Placement is never read in this stub, so the text only goes into a plain title
        /// attribute, whereas Blazorise positions its tooltip on the given side.
        /// </summary>
        [Parameter] public Placement Placement { get; set; }
        protected override string Tag => "span";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            OpenRoot(builder);
            builder.AddAttribute(4, "title", Text);
            builder.AddContent(5, ChildContent);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// No icon font ships, so the icon's name is shown as its text.
    /// </summary>
    public class Icon : BaseComponent
    {
        [Parameter] public IconName Name { get; set; }
        protected override string Tag => "span";
        protected override string CssClass => "icon";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            OpenRoot(builder);
            builder.AddContent(4, Name.ToString());
            builder.CloseElement();
        }
    }

    public class Button : BaseComponent
    {
        [Parameter] public Color Color { get; set; }
        [Parameter] public Size Size { get; set; }
        [Parameter] public bool Disabled { get; set; }
        [Parameter] public EventCallback Clicked { get; set; }
        protected override string Tag => "button";
        protected override string CssClass => "btn" + (Color == Color.None ? "" : $" btn-{Color.ToString().ToLowerInvariant()}") + (Size == Size.ExtraSmall ? " btn-sm" : "");

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            OpenRoot(builder);
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "disabled", Disabled);
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create(this, () => Clicked.InvokeAsync()));
            builder.AddContent(7, ChildContent);
            builder.CloseElement();
        }
    }

    public class CloseButton : BaseComponent
    {
        [Parameter] public EventCallback Clicked { get; set; }
        protected override string Tag => "button";
        protected override string CssClass => "close";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            OpenRoot(builder);
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "aria-label", "Close");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create(this, () => Clicked.InvokeAsync()));
            builder.AddContent(7, "×");
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Hidden until Show() is called; its content is rendered only while shown.
    /// </summary>
    public class Alert : BaseComponent
    {
        /// <summary>
        /// Visibility lives only in this private flag and there is no Visible parameter, unlike
        /// Blazorise's Alert, which can also be shown by binding Visible.
        /// </summary>
        private bool visible;

        [Parameter] public Color Color { get; set; }
        protected override string CssClass => $"alert alert-{Color.ToString().ToLowerInvariant()}";

        public void Show()
        {
            visible = true;
            StateHasChanged();
        }

        public void Hide()
        {
            visible = false;
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (visible)
                base.BuildRenderTree(builder);
        }
    }

    /// <summary>
    /// Its CollapseBody is rendered only while Visible is true.
    /// </summary>
    public class Collapse : BaseComponent
    {
        [Parameter] public bool Visible { get; set; }
        protected override string CssClass => "card";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            OpenRoot(builder);
            builder.OpenComponent<CascadingValue<Collapse>>(4);
            builder.AddAttribute(5, "Value", this);
            builder.AddAttribute(6, "ChildContent", ChildContent);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    public class CollapseBody : BaseComponent
    {
        [CascadingParameter] public Collapse Collapse { get; set; }
        protected override string CssClass => "card-body";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Collapse?.Visible != false)
                base.BuildRenderTree(builder);
        }
    }
}
