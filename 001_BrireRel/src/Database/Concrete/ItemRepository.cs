/*
 * Declares a repository class with only a parameterless constructor and no state.
 */
namespace BrireRel.Database.Concrete
{
    public class ItemRepository 
    {
        public ItemRepository()
        {
        }
    }
}
