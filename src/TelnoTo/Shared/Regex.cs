namespace TelnoTo.Shared
{
    /// <summary>
    /// Metadata-extraction pattern of a profile, with its fields.
    /// </summary>
    public class Regex
    {
        public int Id { get; set; }
        public int ProfileId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public string MatchExpression { get; set; }
        public string MatchSample { get; set; }
        public bool CaseSensitive { get; set; }
        public ICollection<RegexField> RegexFields { get; set; }
    }
}
