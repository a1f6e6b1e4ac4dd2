/*
 * Lets any stored object expose an integer ID that can be read and set.
 */
namespace BrireRel.Database.Concrete
{
    public interface IObject
    {
        int ID { get; set; }
    }
}
