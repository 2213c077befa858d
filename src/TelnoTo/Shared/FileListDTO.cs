namespace TelnoTo.Shared
{
    /// <summary>
    /// Files of a profile sorted by what running its patterns did to them.
    /// </summary>
    public class FileListDTO
    {
        public List<RegexOutput> FilesAffectedByRegexes { get; set; } = new List<RegexOutput>();
        public List<RegexOutput> FilesNotAffectedByRegexes { get; set; } = new List<RegexOutput>();
        public List<RegexOutput> FilesUpToDate { get; set; } = new List<RegexOutput>();
        public List<RegexOutput> FilesWithErrors { get; set; } = new List<RegexOutput>();
    }
}
