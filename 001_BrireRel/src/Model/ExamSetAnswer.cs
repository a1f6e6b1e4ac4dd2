/*
 * Request body for saving an exam's answers; Json.NET writes Questions under the key ExamDetails.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BrireRel.Model
{
    public class ExamSetAnswer
    {
        public int ExamId { get; set; }

        [JsonProperty(PropertyName = "ExamDetails")]
        public List<Question> Questions { get; set; } 
    }
}
