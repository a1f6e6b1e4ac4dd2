/*
 * Base model whose JSON "Message" and "ModelState" fields map onto two string properties.
 */
using Newtonsoft.Json;

namespace BrireRel.Model
{
	public class ModelBase
	{
		public ModelBase ()
		{
		}

		[JsonProperty(PropertyName = "Message")]
		public string ErrorMessage {get;set;}
		[JsonProperty(PropertyName = "ModelState")]
		public string ModelState {get;set;}
	}
}
