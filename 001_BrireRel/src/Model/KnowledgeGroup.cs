/*
 * Holds a Text and Value string pair, and carries no logic.
 */
namespace BrireRel.Model
{
    public class KnowledgeGroup
    {
        public KnowledgeGroup()
        {
        }

        public string Text { get; set; }

        public string Value { get; set; }
    }
}
