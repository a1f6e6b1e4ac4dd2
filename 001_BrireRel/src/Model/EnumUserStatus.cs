/*
 * Three account review states: Unapproved is 0, Approved 1 and Rejected 2.
 */
namespace BrireRel.Model
{
    public enum EnumUserStatus
    {
        Unapproved,
        Approved,
        Rejected,
    }
}
