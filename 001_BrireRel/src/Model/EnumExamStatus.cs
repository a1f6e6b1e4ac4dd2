/*
 * Seven exam states, 0 to 6; view models compare Status strings with these names.
 */
namespace BrireRel.Model
{
    public enum EnumExamStatus
    {
        Released = 0,
        Freezed,
        Marked,
        NotAnswer,
        Submitted,
        Draft,
        Send
    }
}
