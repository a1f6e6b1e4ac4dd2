/*
 * Message kinds: Exam is 0 and System is 1.
 */
namespace BrireRel.Model
{
    public enum EnumMessageType
    {
        Exam = 0,
        System
    }
}
