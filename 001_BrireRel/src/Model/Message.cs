using System;
using System.ComponentModel;

namespace BrireRel.Model
{
    /// <summary>
    /// A notice to the user. Status notifies, so the unread mark follows a local change.
    /// </summary>
    public class Message : INotifyPropertyChanged
    {
        private string status;

        public int Id { get; set; }

        public string Title { get; set; }

        public string Msg { get; set; }

        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// CreatedOn as shown in the list, e.g. "2023-03-05 14:05".
        /// </summary>
        public string FormattedDate
        {
            get { return CreatedOn.ToString("yyyy-MM-dd HH:mm"); }
        }

        /// <summary>
        /// An EnumMessageStatus member name.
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
