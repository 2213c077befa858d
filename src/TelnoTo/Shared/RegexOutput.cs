/*
 * Result for one file: its name, any error text, and per-field changes.
 */
namespace TelnoTo.Shared
{
    public class RegexOutput
    {
        public string FileName { get; set; }
        public string ErrorMessage { get; set; }
        public List<MetadataFieldOutput> MetadataFieldsOutput { get; set; }
    }
}
