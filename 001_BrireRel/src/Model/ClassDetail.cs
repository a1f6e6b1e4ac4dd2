/*
 * Plain data shapes for one class's detail: its Kdb profile, its pending and member profiles, and
 * its groups, with each group carrying its member ids and count.
 */
using System.Collections.Generic;

namespace BrireRel.Model
{
    public class ClassDetail
    {
        public ClassDetail()
        {
        }

        public int ClassId { get; set; }
        public string ClassName { get; set; }
        public string SchoolName { get; set; }
        public UserDetail KdbProfile { get; set; }
        public List<UserDetail> PendingProfiles { get; set; }
        public List<UserDetail> MemberProfiles { get; set; }
        public List<Group> Groups { get; set; } 
    }
    public class Group
    {
        public Group()
        {
        }

        public int GroupId { get; set; }
        public string GroupName { get; set; }
        public int MemberCount { get; set; }
        public int ClassId { get; set; }
        public List<int> MemberIds{ get; set; }
        /// <summary>
        /// The view model overwrites this with a per-group display label rather than the class's
        /// plain name.
        /// </summary>
        public string ClassName{ get; set; }
    }
}
