/*
 * Two read states: Read is 0 and UnRead is 1.
 */
namespace BrireRel.Model
{
    public enum EnumMessageStatus
    {
        Read,
        UnRead
    }
}
