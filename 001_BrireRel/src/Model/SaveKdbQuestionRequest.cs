using System.Collections.Generic;

namespace BrireRel.Model
{
    /// <summary>
    /// Body of /Answer/SaveAnswers: the changed answers and an ExamAnswerAction number.
    /// </summary>
    public class SaveKdbQuestionRequest
    {
        public List<Question> Answers { get; set; }

        public int AnswerAction { get; set; }
    }
}
