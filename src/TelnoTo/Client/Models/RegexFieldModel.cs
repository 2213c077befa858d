/*
 * Describes one named field of a regex, linked by RegexId, with an active flag, a capturing group
 * name, a required metadata field id and its own replacement rules.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Blazorise;
using Blazorise.DataGrid;

namespace TelnoTo.Client.Models
{
    public class RegexFieldModel
    {
        public int Id { get; set; }
        public int RegexId { get; set; }
        [Required] public string Name { get; set; }
        public bool IsActive { get; set; }
        public string CapturingGroup { get; set; }
        /// <summary>
        /// An int defaults to 0, which falls outside this range, so validation rejects a field
        /// until a metadata field id of 1 or more is chosen.
        /// </summary>
        [Range(1, int.MaxValue, ErrorMessage = "The field {0} must be greater than {1}.")]
        public int MetadataFieldId { get; set; }

        public ICollection<RegexReplacementRuleModel> RegexReplacementRules { get; set; }

        /// <summary>
        /// New instances start with an empty list, so rules can be added without a null check.
        /// </summary>
        public RegexFieldModel()
        {
            this.RegexReplacementRules = new List<RegexReplacementRuleModel>();
        }
    }
}
