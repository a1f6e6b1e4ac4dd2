/*
 * Names two states, Draft and Marked; Draft is first, so it is the default value zero.
 */
namespace BrireRel.Model
{
  public enum EnumMarkSatus
  {
    Draft,
    Marked

  }
}
