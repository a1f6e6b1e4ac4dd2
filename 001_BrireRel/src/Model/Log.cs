/*
 * Holds a log message, device info and user id, without logic.
 */
namespace BrireRel.Model
{
    public class Log
    {
        public Log()
        {

        }

        public string DeviceInfo { get; set; }

        public string LogMessage { get; set; }

        public int UserId { get; set; }
    }
}
