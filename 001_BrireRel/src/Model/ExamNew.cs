/*
 * Holds one exam record for data binding and raises PropertyChanged whenever a stored value
 * actually changes. Month, Day and WeekDayInChinese are not stored but computed from CreatedOn on
 * every read. Their setters only compare the incoming value with the computed one and raise a
 * notification, discarding the value. For that reason CreatedOn's setter announces all three
 * derived names along with its own, so bound views refresh the date parts when the creation time
 * changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using SQLite;
using BrireRel.Helpers;

namespace BrireRel.Model
{
    public class ExamNew : INotifyPropertyChanged
    {
        private int id;
        private string status;
        private string name;
        private string content;
        private int subjectId;
        private string subject;
        private double totalValue;
        private int minites;
        private DateTime createdOn;
        private EnumExamType examType;
        private List<ExamNewDetail> examDetail;

        public int Id
        {
            get { return id; }
            set
            {
                if (id == value)
                    return;
                id = value;
                OnPropertyChanged("Id");
            }
        }

        public string Month
        {
            // Gives the month number followed by the month label with no zero padding, so a March
            // date gives "3" plus LABEL_CHINESE_MONTH.
            get { return CreatedOn.Month + ConstantValue.LABEL_CHINESE_MONTH; }
            // The assigned value is never stored. A different value only triggers a notification,
            // and readers still see the value computed from CreatedOn.
            set
            {
                if (String.Equals(Month, value,StringComparison.Ordinal))
                    return;
                OnPropertyChanged("Month");
            }
        }

        public int Day
        {
            get {
                return CreatedOn.Day;
            }
            set
            {
                if (Day == value)
                    return;
                OnPropertyChanged("Day");
            }
        }

        public string WeekDayInChinese
        {
            get
            {
                string ret=string.Empty;
                // All seven DayOfWeek values are covered, so the empty default is replaced for any
                // valid date.
                switch (CreatedOn.DayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        ret = ConstantValue.LABEL_SUNDAY;
                        break;
                    case DayOfWeek.Monday:
                        ret = ConstantValue.LABEL_MONDAY;
                        break;
                    case DayOfWeek.Tuesday:
                        ret = ConstantValue.LABEL_TUESDAY;
                        break;
                    case DayOfWeek.Wednesday:
                        ret = ConstantValue.LABEL_WEDNESDAY;
                        break;
                    case DayOfWeek.Thursday:
                        ret = ConstantValue.LABEL_THURSDAY;
                        break;
                    case DayOfWeek.Friday:
                        ret = ConstantValue.LABEL_FRIDAY;
                        break;
                    case DayOfWeek.Saturday:
                        ret = ConstantValue.LABEL_SATURDAY;
                        break;
                }

                // Appends a space and the 24-hour time, so a Wednesday at 14:05 gives
                // LABEL_WEDNESDAY followed by " 14:05".
                return ret +" "+ CreatedOn.ToString("HH:mm");
            }
            set
            {
                if (String.Equals(WeekDayInChinese, value,StringComparison.Ordinal))
                    return;
                OnPropertyChanged("WeekDayInChinese");
            }
        }

        public string Status
        {
            get { return status; }
            set
            {
                // Static String.Equals on two strings compares ordinally and treats two nulls as
                // equal, so setting null over null raises nothing.
                if (String.Equals(status, value))
                    return;
                status = value;
                OnPropertyChanged("Status");
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (String.Equals(name, value))
                    return;
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Content
        {
            get { return content; }
            set
            {
                if (string.Equals(content, value))
                    return;
                content = value;
                OnPropertyChanged("Content");
            }
        }

        public int SubjectId {
            get
            {
                return subjectId;
            }
            set
            {
                if (subjectId == value)
                    return;
                subjectId = value;
                OnPropertyChanged("SubjectId");
            }
        }
        public string Subject
        {
            get
            {
                return subject;
            }
            set
            {
                if (string.Equals(subject, value))
                    return;
                subject = value;
                OnPropertyChanged("Subject");
            }
        }

        public double TotalValue
        {
            get { return totalValue; }
            set
            {
                // This is an exact double comparison, so a value that differs only by rounding
                // still counts as a change and raises a notification.
                if (totalValue == value)
                    return;
                totalValue = value;
                OnPropertyChanged("TotalValue");
            }
        }

        public int Minites
        {
            get { return minites; }
            set
            {
                if (minites == value)
                    return;
                minites = value;
                OnPropertyChanged("Minites");
            }
        }

        public DateTime CreatedOn
        {
            get { return createdOn; }
            set
            {
                // The derived date properties are notified along with CreatedOn, since their
                // getters read this field and have no storage of their own.
                if (DateTime.Equals(createdOn, value))
                    return;
                createdOn = value;
                OnPropertyChanged("Month");
                OnPropertyChanged("Day");
                OnPropertyChanged("WeekDayInChinese");
                OnPropertyChanged("CreatedOn");
            }
        }

        /// <summary>
        /// Newtonsoft.Json reads and writes this property under the name ExamType.
        /// </summary>
        [JsonProperty(PropertyName = "ExamType")]
        public EnumExamType ExamType
        {
            get { return examType; }
            set
            {
                if (examType == value)
                    return;
                examType = value;
                OnPropertyChanged("ExamType");
            }
        }

        public List<ExamNewDetail> ExamDetail
        {
            get
            {
                return examDetail;
            }
            set
            {
                // Compares references only. Assigning the same list instance raises nothing, and
                // adding or removing items in the list raises no notification either.
                if (examDetail == value)
                    return;
                examDetail = value;
                OnPropertyChanged("ExamDetail");
            }
        }



        /// <summary>
        /// Keeps the event's backing field out of binary serialization, so subscribers are not
        /// serialized along with the model.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if(handler!=null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
