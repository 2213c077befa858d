// Part of the replacement for Blazorise 0.9 (not served here): the DataGrid's columns and the
// contexts that its templates receive. A column renders nothing itself: it registers with its grid.
using Microsoft.AspNetCore.Components;

namespace Blazorise.DataGrid
{
    public class CommandContext
    {
        public EventCallback Clicked { get; set; }
    }

    public class CommandContext<TItem> : CommandContext
    {
        public TItem Item { get; set; }
    }

    /// <summary>
    /// The value of one cell of the edit row; setting CellValue changes the value that Save hands on.
    /// </summary>
    public class CellEditContext
    {
        private readonly IDictionary<string, object> values;
        private readonly string fieldName;

        public CellEditContext(IDictionary<string, object> values, string field)
        {
            this.values = values;
            this.fieldName = field;
        }

        public object CellValue
        {
            get => values.TryGetValue(fieldName, out var value) ? value : null;
            set => values[fieldName] = value;
        }
    }

    public class SavedRowItem<TItem, TValues>
    {
        public SavedRowItem(TItem item, TValues values)
        {
            Item = item;
            Values = values;
        }

        public TItem Item { get; }
        public TValues Values { get; }
    }

    public class DataGridColumn<TItem> : ComponentBase, IDisposable
    {
        [CascadingParameter] public DataGrid<TItem> ParentDataGrid { get; set; }
        [Parameter] public string Field { get; set; }
        [Parameter] public string Caption { get; set; }
        [Parameter] public bool Editable { get; set; }
        [Parameter] public bool Readonly { get; set; }
        [Parameter] public Action<ValidatorEventArgs> Validator { get; set; }
        [Parameter] public SortDirection Direction { get; set; }
        [Parameter] public RenderFragment<TItem> DisplayTemplate { get; set; }
        [Parameter] public RenderFragment<CellEditContext> EditTemplate { get; set; }
        [Parameter] public string Width { get; set; }
        [Parameter] public TextAlignment TextAlignment { get; set; }

        protected override void OnInitialized() => ParentDataGrid?.AddColumn(this);

        /// <summary>
        /// A dotted Field naming a nested path finds no property here and yields null, unlike
        /// Blazorise, which follows nested fields.
        /// </summary>
        internal object GetValue(TItem item) => Field == null ? null : typeof(TItem).GetProperty(Field)?.GetValue(item);

        public void Dispose() => ParentDataGrid?.RemoveColumn(this);
    }

    public class DataGridCheckColumn<TItem> : DataGridColumn<TItem> { }

    public class DataGridSelectColumn<TItem> : DataGridColumn<TItem> { }

    public class DataGridCommandColumn<TItem> : DataGridColumn<TItem>
    {
        [Parameter] public RenderFragment<CommandContext<TItem>> EditCommandTemplate { get; set; }
        [Parameter] public RenderFragment<CommandContext<TItem>> DeleteCommandTemplate { get; set; }
        [Parameter] public RenderFragment<CommandContext<TItem>> SaveCommandTemplate { get; set; }
        [Parameter] public RenderFragment<CommandContext<TItem>> CancelCommandTemplate { get; set; }
        [Parameter] public RenderFragment<CommandContext> NewCommandTemplate { get; set; }
        [Parameter] public RenderFragment<CommandContext> ClearFilterCommandTemplate { get; set; }
    }
}
