/*
 * Four school metadata types, numbered 0 to 3 in declared order.
 */
namespace BrireRel.Model
{
    public enum EnumSchoolMetaType
    {
        科目,
        知识组,
        年级,
        知识点
    }
}
