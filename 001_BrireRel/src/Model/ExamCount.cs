namespace BrireRel.Model
{
	/// <summary>
	/// Exam and homework counts.
	/// </summary>
	public class ExamCount
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ExamCount"/> class.
		/// </summary>
		public ExamCount ()
		{

		}
		/// <summary>
		/// Gets or sets the pending exam count.
		/// </summary>
		public int PendingExamCount{ get; set; }
		/// <summary>
		/// Gets or sets the finish exam count.
		/// </summary>
		public int FinishExamCount{ get; set; }
		/// <summary>
		/// Gets or sets the pending homework count.
		/// </summary>
		public int PendingHwCount{ get; set; }
		/// <summary>
		/// Gets or sets the finish homework count.
		/// </summary>
		public int FinishHwCount { get; set; }
	}
}
