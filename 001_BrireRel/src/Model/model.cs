/*
 * Maps JSON to plain data classes with Newtonsoft.Json. A wrapper holds one Gender, and five
 * same-shaped classes (Gender, Province, City, District, School) each carry a Text and a Value
 * string.
 */
using System;
using Newtonsoft.Json;

namespace BrireRel.Model
{
	public class GenderJson
	{
		public GenderJson (){ }
		/// <summary>
		/// This property has no JsonProperty attribute, so Newtonsoft matches it by its name,
		/// "Gender".
		/// </summary>
		public Gender Gender { get; set; }
	}

	public class Gender
	{
		public Gender(){ }
		/// <summary>
		/// JsonProperty pins the JSON key, so renaming this C# property keeps the key "Text".
		/// </summary>
		[JsonProperty(PropertyName="Text")]
		public String Text { get; set; }
		[JsonProperty(PropertyName="Value")]
		public String Value { get; set; }
	}

	public class Province
	{
		public Province(){ }
		[JsonProperty(PropertyName="Text")]
		public String Text { get; set; }
		[JsonProperty(PropertyName="Value")]
		public String Value { get; set; }
	}


	public class City
	{
		public City(){ }
		[JsonProperty(PropertyName="Text")]
		public String Text { get; set; }
		[JsonProperty(PropertyName="Value")]
		public String Value { get; set; }
	}


	public class District
	{
		public District(){ }
		[JsonProperty(PropertyName="Text")]
		public String Text { get; set; }
		[JsonProperty(PropertyName="Value")]
		public String Value { get; set; }
	}

	public class School
	{
		public School(){ }
		[JsonProperty(PropertyName="Text")]
		public String Text { get; set; }
		[JsonProperty(PropertyName="Value")]
		public String Value { get; set; }
	}

}
