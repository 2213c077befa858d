/*
 * Pairs a metadata field's numeric Id with its name, nothing more.
 */
namespace TelnoTo.Shared
{
    public class MetadataField
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
