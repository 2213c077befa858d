/*
 * Carries a single error message string.
 */
namespace TelnoTo.Client.Models
{
    public class ErrorDto
    {
        public string Message { get; set; }
    }
}
