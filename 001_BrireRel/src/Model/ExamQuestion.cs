using System.Collections.Generic;

namespace BrireRel.Model
{
    /// <summary>
    /// An exam as opened for answering (/Exam/AnswerQuestions/{id}): the student's answer sheet
    /// and its questions.
    /// </summary>
    public class ExamQuestion
    {
        /// <summary>
        /// Set by the service from the requested id.
        /// </summary>
        public string ExamId { get; set; }

        public string ExamName { get; set; }

        /// <summary>
        /// Id of the student's answer sheet, used when saving time and submitting.
        /// </summary>
        public string AnswerId { get; set; }

        public EnumExamStatus Status { get; set; }

        /// <summary>
        /// Time limit in seconds; 0 means none.
        /// </summary>
        public int LimitSeconds { get; set; }

        /// <summary>
        /// Seconds already spent on the sheet.
        /// </summary>
        public int UsedSeconds { get; set; }

        public double TotalScore { get; set; }

        public double TotalValue { get; set; }

        public List<Question> Questions { get; set; }
    }
}
