/*
 * A plain data holder for publishing an exam: an exam id, a flag, two lists of integer ids and two
 * lists of class detail objects. The constructor sets nothing, so every list stays null until a
 * caller assigns it.
 */
using System.Collections.Generic;
using SQLite;

namespace BrireRel.Model
{
    public class PublishExam
    {
        public PublishExam()
        {
        }

        public int ExamId
        {
            get;
            set;
        }

        public bool IsClassPublish
        {
            get;
            set;
        }

        public List<int> SelectedClasses
        {
            get;
            set;
        }

        public List<int> SelectedGroups
        {
            get;
            set;
        }

        public List<TeacherClass> ClassList
        {
            get;
            set;
        }

        public List<ClassDetail> ClassGroupsList
        {
            get;
            set;
        }
    }
}
