namespace TelnoTo.Shared
{
    /// <summary>
    /// Replacement applied to a field's captured value, as plain text or as a pattern.
    /// </summary>
    public class RegexReplacementRule
    {
        public int Id { get; set; }
        public int RegexFieldId { get; set; }
        public bool IsActive { get; set; }
        public bool IsRegex { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }
}
