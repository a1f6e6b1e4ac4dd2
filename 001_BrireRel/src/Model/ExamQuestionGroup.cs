using System.Collections.Generic;

namespace BrireRel.Model
{
    /// <summary>
    /// The questions of one type on the answer card. Ids run 0, 1, 2... in display order.
    /// </summary>
    public class ExamQuestionGroup
    {
        public int Id { get; set; }

        /// <summary>
        /// An EnumQuestionType member name.
        /// </summary>
        public string QuestionType { get; set; }

        public List<Question> Questions { get; set; }
    }
}
