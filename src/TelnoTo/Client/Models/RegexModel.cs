/*
 * Describes a named regex belonging to a profile, with a match expression checked by a validation
 * attribute, a sample string, case sensitivity and its fields.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using TelnoTo.Client.Validation;

namespace TelnoTo.Client.Models
{
    public class RegexModel
    {
        public int Id { get; set; }
        public int ProfileId { get; set; }
        [Required]
        public string Name { get; set; }
        public bool IsActive { get; set; }
        [IsRegex]
        public string MatchExpression { get; set; }
        public string MatchSample { get; set; }
        public bool CaseSensitive { get; set; }
        /// <summary>
        /// Unlike the rules list in RegexFieldModel, this collection is not initialised here and is
        /// null on a new instance until assigned.
        /// </summary>
        public virtual ICollection<RegexFieldModel> RegexFields { get; set; }
    }
}
