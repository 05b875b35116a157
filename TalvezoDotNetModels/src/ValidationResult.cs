/*
 * Pairs a pass or fail result with a message.
 */
namespace Talvezo.DotNet.Models
{
	public class ValidationResult
	{
		public ValidationResult(bool result, string message)
		{
			Result = result;
			Message = message;
		}

		public bool Result { get; set; }
		public string Message { get; set; }
	}
}
