using System;
using Newtonsoft.Json;

namespace BrireRel.Model
{
	public class SubjectFilter
	{
		public SubjectFilter(){ }
		[JsonProperty(PropertyName="Text")]
		public String Text { get; set; }
		[JsonProperty(PropertyName="Value")]
		public String Value { get; set; }
	}
}
