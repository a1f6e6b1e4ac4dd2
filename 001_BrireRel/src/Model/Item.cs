/*
 * Plain data record with an integer ID, a name and a description, usable wherever IObject is
 * expected.
 */
using BrireRel.Database.Concrete;

namespace BrireRel.Model
{
    public class Item : IObject
    {
        public Item()
        {
        }

        public int ID
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }
}
