/*
 * Accepts a value only if it is a non-blank string that parses as a .NET regular expression.
 * Parsing is tested by matching the pattern against an empty string, where a malformed pattern
 * throws ArgumentException.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace TelnoTo.Client.Validation
{
    public class IsRegexAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            var valueAsString = value as string;
            if (string.IsNullOrWhiteSpace(valueAsString))
            {
                return false;
            }
            
            try
            {
                Regex.Match("", valueAsString);
            }
            catch (ArgumentException)
            {
                return false;
            }
            return true;
        }
    }
}
