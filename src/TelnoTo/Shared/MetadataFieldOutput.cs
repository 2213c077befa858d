/*
 * Old and new value of one field, listed per file by RegexOutput.
 */
namespace TelnoTo.Shared
{
    public class MetadataFieldOutput
    {
        public MetadataField MetadataField { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }
}
