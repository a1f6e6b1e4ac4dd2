/*
 * Holds one error text in a settable Message property.
 */
using Newtonsoft.Json;


namespace BrireRel
{
	public class ErrorMessage
	{
		public ErrorMessage ()
		{
		}

		public string Message { get; set; }
	}
}
