using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Autofac;
using BrireRel.Helpers;
using BrireRel.Repository.Abstract;

namespace BrireRel
{
    public static class LogMessage
    {
        /// <summary>
        /// Writes the message to the debug output and posts it, with the device and user, to the
        /// server log (ILogService). Logging never throws: a failed post is only written out.
        /// </summary>
        public static void Log(string message)
        {
            Debug.WriteLine(message);
            try
            {
                var log = new Model.Log { DeviceInfo = Utility.DeviceID, LogMessage = message, UserId = Settings.UserIDSettings };
                AppContainer.Container.Resolve<ILogService>().PostLog(log).ContinueWith(t => Debug.WriteLine(t.Exception.Message), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
        }
    }
}
