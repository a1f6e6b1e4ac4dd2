/*
 * Two answer states: Released is numbered 0 and Draft 1.
 */
namespace BrireRel.Model
{
    public enum EnumAnswerStatus
    {
        Released,
        Draft,
    }
}
