namespace BrireRel.Model
{
    /// <summary>
    /// Body of /ApiAccount/VerifyPhoneNumber: the new number and the code sent to it.
    /// </summary>
    public class VerifyPhoneNumber
    {
        public string PhoneNumber { get; set; }

        public string Code { get; set; }
    }
}
