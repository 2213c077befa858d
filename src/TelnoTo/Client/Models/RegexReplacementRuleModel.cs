/*
 * Plain client-side copy of the shared RegexReplacementRule shape: same six settable properties,
 * no behaviour or validation.
 */
namespace TelnoTo.Client.Models
{
    public class RegexReplacementRuleModel
    {
        public int Id { get; set; }
        public int RegexFieldId { get; set; }
        public bool IsActive { get; set; }
        public bool IsRegex { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }
}
