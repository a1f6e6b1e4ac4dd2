/*
 * Holds one question-type line of an exam: a count of questions and a score for each, with their
 * product exposed as display text for binding. Changing Count or Score also raises TotalScore,
 * because TotalScore is computed on each read and never stored.
 */
using System;
using System.ComponentModel;
namespace BrireRel.Model
{
    public class ExamNewDetail : INotifyPropertyChanged
    {
        private string questionType;
        private int count;
        private double score;

        public string QuestionType
        {
            get { return questionType; }
            set
            {
                if (string.Equals(questionType, value,StringComparison.Ordinal))
                    return;
                questionType = value;
                OnPropertyChanged("QuestionType");
            }
        }

        public int Count
        {
            get { return count; }
            set
            {
                if (count == value)
                    return;
                count = value;
                OnPropertyChanged("TotalScore");
                OnPropertyChanged("Count");
            }
        }

        public double Score
        {
            get { return score; }
            set
            {
                if (score == value)
                    return;
                score = value;
                OnPropertyChanged("TotalScore");
                OnPropertyChanged("Score");
            }
        }

        public string TotalScore
        {
            // Multiplies the count by the per-question score and wraps the result in fixed prefix
            // and suffix characters. For example, 5 questions at 2.5 give 12.5, and 4 questions at
            // 2 give 10 with no decimal part.
            get { return "共" + Count * Score + "分"; }
            // The assigned value is discarded; a value that differs from the computed text only
            // raises a notification.
            set {
                if (string.Equals(TotalScore, value,StringComparison.Ordinal))
                    return;
                OnPropertyChanged("TotalScore");
            }
            
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }

        }

    }
}
