using System;
using System.Collections.Generic;
using BrireRel.Helpers;

namespace BrireRel.Model
{
    /// <summary>
    /// A question in the incorrect-answer book (/Answer/GetFavourites), and the body of
    /// /Answer/Favourite (Id and IsFavourite only). Id is the question's ID as text.
    /// </summary>
    public class FavouriteQuestion
    {
        public string Id { get; set; }
        public bool IsFavourite { get; set; }
        public string QuestionType { get; set; }
        public string Content { get; set; }
        public string ExamName { get; set; }
        public string AnswerString { get; set; }
        public List<string> Answer { get; set; }
        public string CorrectAnswer { get; set; }
        public double Score { get; set; }
        public double SValue { get; set; }

        /// <summary>
        /// The subject's name.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Names of the question's knowledge points.
        /// </summary>
        public List<string> Kps { get; set; }

        /// <summary>
        /// Release date of the exam the question came from.
        /// </summary>
        public DateTime ReleaseDate { get; set; }

        public string KnowledgeGroup
        {
            get { return Kps == null ? string.Empty : string.Join("、", Kps); }
        }

        public string ReleaseMonth
        {
            get { return ReleaseDate.Month + ConstantValue.LABEL_CHINESE_MONTH; }
        }

        public int ReleaseDay
        {
            get { return ReleaseDate.Day; }
        }

        public string ReleaseWeekday
        {
            get { return Exam.ToWeekDayInChinese(ReleaseDate); }
        }
    }
}
