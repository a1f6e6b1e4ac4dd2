namespace BrireRel.Model
{
    /// <summary>
    /// Members number from zero: Exam is 0 and HomeWork is 1.
    /// </summary>
    public enum EnumExamType
    {
        Exam,
        HomeWork
    }
}
