/*
 * Data holder for a teacher's message state: unmarked and Kdb-sent message strings, plus a flag
 * for a new student application.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace BrireRel
{
    public class TeacherMessage
    {
        public TeacherMessage()
        {
        }
        public List<string> UnMarkMessages { get; set; }
        public List<string> KdbSendMessages { get; set; }
        public bool IsNewStudentApply { get; set; }
    }
}
