using System;
using System.ComponentModel;
using BrireRel.Helpers;

namespace BrireRel.Model
{
    /// <summary>
    /// One exam or homework of a list page. YearMonth, Month, Day and WeekDayInChinese are derived
    /// from Releasedate; Status and Indicator notify, since the list changes them in place.
    /// </summary>
    public class Exam : INotifyPropertyChanged
    {
        private string status;
        private bool indicator;

        public int Id { get; set; }

        public string Name { get; set; }

        public EnumExamType ExamType { get; set; }

        public DateTime Releasedate { get; set; }

        /// <summary>
        /// Score as a whole percent of the total.
        /// </summary>
        public double TotalPercentage { get; set; }

        /// <summary>
        /// An EnumExamStatus member name.
        /// </summary>
        public string Status
        {
            get { return status; }
            set
            {
                if (string.Equals(status, value, StringComparison.Ordinal))
                    return;
                status = value;
                OnPropertyChanged("Status");
            }
        }

        /// <summary>
        /// True while the student has not opened the exam since it changed (the new-exam dot).
        /// </summary>
        public bool Indicator
        {
            get { return indicator; }
            set
            {
                if (indicator == value)
                    return;
                indicator = value;
                OnPropertyChanged("Indicator");
            }
        }

        /// <summary>
        /// Group key: year then month without padding, e.g. March 2023 gives "20233".
        /// </summary>
        public string YearMonth
        {
            get { return Releasedate.Year.ToString() + Releasedate.Month.ToString(); }
        }

        public string Month
        {
            get { return Releasedate.Month + ConstantValue.LABEL_CHINESE_MONTH; }
        }

        public int Day
        {
            get { return Releasedate.Day; }
        }

        public string WeekDayInChinese
        {
            get { return ToWeekDayInChinese(Releasedate); }
        }

        /// <summary>
        /// Weekday label, a space, then 24-hour time, e.g. a Friday at 14:05 gives "周五 14:05".
        /// </summary>
        public static string ToWeekDayInChinese(DateTime date)
        {
            string[] labels =
            {
                ConstantValue.LABEL_SUNDAY, ConstantValue.LABEL_MONDAY, ConstantValue.LABEL_TUESDAY, ConstantValue.LABEL_WEDNESDAY,
                ConstantValue.LABEL_THURSDAY, ConstantValue.LABEL_FRIDAY, ConstantValue.LABEL_SATURDAY
            };
            return labels[(int)date.DayOfWeek] + " " + date.ToString("HH:mm");
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
