using System.Collections.ObjectModel;
using System.Linq;
using BrireRel.Helpers;

namespace BrireRel.Model
{
    /// <summary>
    /// The exams of one release month, as one group of a grouped list view.
    /// </summary>
    public class ExamGroup : ObservableCollection<Exam>
    {
        public ExamGroup(IGrouping<string, Exam> exams) : base(exams)
        {
            YearMonth = exams.Key;
        }

        /// <summary>
        /// The Exam.YearMonth key shared by every exam of the group.
        /// </summary>
        public string YearMonth { get; private set; }

        /// <summary>
        /// Group header, e.g. "2023年3月".
        /// </summary>
        public string MonthValue
        {
            get
            {
                if (Count == 0)
                    return string.Empty;
                var date = this[0].Releasedate;
                return date.Year + ConstantValue.LABEL_CHINESE_YEAR + date.Month + ConstantValue.LABEL_CHINESE_MONTH;
            }
        }
    }
}
