// Part of the replacement for Blazorise 0.9 (not served here): the enums that the client names.
namespace Blazorise
{
    public enum Color { None, Primary, Secondary, Success, Danger, Warning, Info, Light, Dark, Link }

    public enum JustifyContent { None, Start, End, Center, Between, Around }

    public enum Float { None, Left, Right }

    public enum ButtonsRole { Addons, Toolbar }

    public enum TextAlignment { None, Left, Center, Right, Justified }

    public enum HeadingSize { Is1 = 1, Is2, Is3, Is4, Is5, Is6 }

    public enum Placement { Top, Bottom, Left, Right }

    public enum Size { None, ExtraSmall, Small, Medium, Large, ExtraLarge }

    /// <summary>
    /// Only three names here, while Blazorise's IconName lists many more.
    /// </summary>
    public enum IconName { Save, Times, ArrowRight }

    public enum ValidationMode { Auto, Manual }

    public enum ValidationStatus { None, Success, Error }
}

namespace Blazorise.DataGrid
{
    public enum DataGridEditMode { Form, Inline, Popup }

    public enum SortDirection { None, Ascending, Descending }
}
