namespace TelnoTo.Shared
{
    /// <summary>
    /// Capturing group of a pattern that fills one metadata field.
    /// </summary>
    public class RegexField
    {
        public int Id { get; set; }
        public int RegexId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public string CapturingGroup { get; set; }
        public int MetadataFieldId { get; set; }
        public ICollection<RegexReplacementRule> RegexReplacementRules { get; set; }
    }
}
