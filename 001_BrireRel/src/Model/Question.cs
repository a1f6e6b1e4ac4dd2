using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrireRel.Model
{
    public class Question
    {
        public Question()
        {
        }

        public int ID { get; set; }
        public bool IsFavourite { get; set; }
        public string QuestionType { get; set; }
        public string Content { get; set; }
        public string ExamName { get; set; }

        public string AnswerString { get; set; }

        /// <summary>
        /// Neither an initializer nor the constructor creates this list, so it stays null until
        /// assigned.
        /// </summary>
        public List<string> Answer { get; set; }

        public string CorrectAnswer { get; set; }
        public double Score { get; set; }
        public double SValue { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Marks the question being answered; kept on the device only.
        /// </summary>
        [JsonIgnore]
        public bool IsUnderAnswer { get; set; }

        /// <summary>
        /// The answer images fetched for display; kept on the device only.
        /// </summary>
        [JsonIgnore]
        public List<QuestionImage> Images { get; set; }
    }
}
