using BrireRel.Helpers;

namespace BrireRel.Network
{
    public static class ApiConstants
    {
        /// <summary>
        /// Read on every use, so a WEB_SERVICE_ADDRESS set at start-up is the one requests go to.
        /// </summary>
        public static string API_URL
        {
            get { return ConstantValue.WEB_SERVICE_ADDRESS; }
        }
    }
}
