/*
 * Two exam request type codes: P is numbered 0 and Y is 1.
 */
namespace BrireRel.Model
{
    public enum EnumExamRequestType
    {
        P,
        Y
    }
}
