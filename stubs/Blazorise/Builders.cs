// Part of the replacement for Blazorise 0.9 (not served here): the fluent spacing and column-size
// builders, which turn into Bootstrap class names.
namespace Blazorise
{
    public class Spacing
    {
        private readonly string prefix;
        private readonly string size;

        public Spacing(string prefix, string size)
        {
            this.prefix = prefix;
            this.size = size;
        }

        public string Class { get; private init; }

        public Spacing OnX => Side("x");
        /// <summary>
        /// Gives ms-{size} in this stub, where Blazorise's Bootstrap 4 provider writes ml-{size}.
        /// </summary>
        public Spacing FromLeft => Side("s");
        public Spacing FromTop => Side("t");

        private Spacing Side(string side) => new(prefix, size) { Class = $"{prefix}{side}-{size}" };

        public override string ToString() => Class ?? $"{prefix}-{size}";
    }

    public static class Margin
    {
        /// <summary>
        /// Only Is1 is offered here, while Blazorise's Margin has the other sizes too.
        /// </summary>
        public static Spacing Is1 => new("m", "1");
    }

    public class ColumnSizeBuilder
    {
        private readonly List<string> classes = new();
        private string pending;

        internal ColumnSizeBuilder Size(string size)
        {
            Commit("col-");
            pending = size;
            return this;
        }

        public ColumnSizeBuilder IsFull => Size("12");
        public ColumnSizeBuilder Is2 => Size("2");
        public ColumnSizeBuilder Is10 => Size("10");
        public ColumnSizeBuilder OnTablet => Commit("col-md-");
        public ColumnSizeBuilder OnDesktop => Commit("col-lg-");
        public ColumnSizeBuilder WithOffset => Commit("offset-");

        private ColumnSizeBuilder Commit(string prefix)
        {
            if (pending != null)
                classes.Add(prefix + pending);
            pending = null;
            return this;
        }

        public override string ToString() => string.Join(" ", pending == null ? classes : classes.Append("col-" + pending));
    }

    public static class ColumnSize
    {
        public static ColumnSizeBuilder IsFull => new ColumnSizeBuilder().IsFull;
        public static ColumnSizeBuilder Is10 => new ColumnSizeBuilder().Is10;
    }
}
