namespace BrireRel.Model
{
    /// <summary>
    /// A subject tile of the subject list (/Exam/GetSubjectIndicators).
    /// </summary>
    public class Subject
    {
        public string Text { get; set; }

        /// <summary>
        /// The subject id.
        /// </summary>
        public string Value { get; set; }

        public string ImagePath { get; set; }

        /// <summary>
        /// True when the subject has an exam the student has not opened.
        /// </summary>
        public bool Indicator { get; set; }
    }
}
