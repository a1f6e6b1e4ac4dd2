namespace BrireRel.Model
{
    /// <summary>
    /// The area found for a GPS position, by names as the province, city and district lists give
    /// them.
    /// </summary>
    public class GPSReturnAddress
    {
        public string Province { get; set; }

        public string City { get; set; }

        public string District { get; set; }
    }
}
