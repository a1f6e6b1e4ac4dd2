using System;
using BrireRel.Helpers;
using Xamarin.Forms;

namespace BrireRel.Model
{
    /// <summary>
    /// A question of the teacher's exam statistics: the question with a student's answer (answer
    /// detail page) and the share of the students' answers that were correct (statistics blocks).
    /// </summary>
    public class StudentAnswerStatisticsItem : Question
    {
        /// <summary>
        /// 正确率, 0 to 100.
        /// </summary>
        public double CorrectRate { get; set; }

        public string QuestionContent
        {
            get { return Content; }
        }

        /// <summary>
        /// 填空 and 问答 are answered with photos and marked by the teacher.
        /// </summary>
        public bool IsSubjectiveQuestion()
        {
            return QuestionType == EnumQuestionType.填空.ToString() || QuestionType == EnumQuestionType.问答.ToString();
        }

        public string SubjectiveLabel
        {
            get { return "得分: " + Score + "/" + SValue; }
        }

        public string BlockText
        {
            get { return Math.Round(CorrectRate) + "%"; }
        }

        /// <summary>
        /// The statistics bands: from 85% the 优秀 green, from 60% the 及格 theme colour, else the
        /// 不及格 orange, as the page's bars.
        /// </summary>
        public Color BgColor
        {
            get { return CorrectRate >= 85 ? ConstantValue.BLOCK_GREEN : CorrectRate >= 60 ? ConstantValue.THEME_COLOR : ConstantValue.TEXT_ORANGE; }
        }
    }
}
