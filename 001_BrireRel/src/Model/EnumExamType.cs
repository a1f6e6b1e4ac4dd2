namespace BrireRel.Model
{
    /// <summary>
    /// Members number from zero: Exam is 0, HomeWork is 1 and Practice is 2. Practice exams are
    /// answered one question at a time (ExamDetailPage).
    /// </summary>
    public enum EnumExamType
    {
        Exam,
        HomeWork,
        Practice
    }
}
