namespace BrireRel.Model
{
    /// <summary>
    /// Body of /Group/GetClassInfo: the id of the class whose detail is asked for.
    /// </summary>
    public class ClassDetailPostModel
    {
        public string ClassId { get; set; }
    }
}
