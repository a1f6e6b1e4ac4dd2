namespace BrireRel.Model
{
    /// <summary>
    /// One answer image of a question: its server path and its bytes.
    /// </summary>
    public class QuestionImage
    {
        public string Path { get; set; }

        public byte[] Bytes { get; set; }
    }
}
