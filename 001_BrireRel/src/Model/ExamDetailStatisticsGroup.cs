using System.Collections.Generic;

namespace BrireRel.Model
{
    /// <summary>
    /// The questions of one type in the teacher's exam statistics, each with its correct rate.
    /// </summary>
    public class ExamDetailStatisticsGroup
    {
        /// <summary>
        /// An EnumQuestionType member name.
        /// </summary>
        public string QuestionType { get; set; }

        public List<StudentAnswerStatisticsItem> ExamDetails { get; set; }
    }
}
