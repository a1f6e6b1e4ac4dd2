namespace BrireRel.Model
{
    /// <summary>
    /// Sent as its number in SaveKdbQuestionRequest.AnswerAction.
    /// </summary>
    public enum ExamAnswerAction
    {
        TempSave
    }
}
