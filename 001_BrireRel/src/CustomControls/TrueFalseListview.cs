using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.Model;

namespace BrireRel.CustomControls
{
    /// <summary>
    /// One answer row for a true/false question: two options, 对 and 错, chosen one at a time.
    /// </summary>
    public class TrueFalseListview : SingleSelectionListView
    {
        public TrueFalseListview(Question question, double height, bool enabled, int sequence = 0)
            : base(question, true, height, enabled, sequence, new[] { ConstantValue.LABEL_ANSWER_TRUE, ConstantValue.LABEL_ANSWER_FALSE })
        {
        }

        protected override void SendAnswer()
        {
            MessagingCenter.Send<TrueFalseListview, Question>(this, ConstantValue.MSG_QUESTION_TRUEFALSE, CurrentQuestion);
        }
    }
}
