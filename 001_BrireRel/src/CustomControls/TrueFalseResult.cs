using BrireRel.Model;

namespace BrireRel.CustomControls
{
    /// <summary>
    /// Review row for a true/false question: the correct answer (对 or 错) beside the student's,
    /// laid out as SingleSelectionResult does.
    /// </summary>
    public class TrueFalseResult : SingleSelectionResult
    {
        public TrueFalseResult(Question question, double height) : base(question, true, height)
        {
        }
    }
}
