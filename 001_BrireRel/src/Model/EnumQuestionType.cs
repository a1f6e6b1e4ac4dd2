/*
 * Six question types, numbered 0 to 5 in the order declared.
 */
namespace BrireRel.Model
{
    public enum EnumQuestionType
    {
        单选,
        多选,
        填空,
        判断,
        问答,
        空白
    }
}
