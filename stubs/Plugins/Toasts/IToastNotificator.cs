// Stand-in for the Toasts.Forms.Plugin plug-in: the platform's toast service (implemented by the device stand-in).
using System;
using System.Threading.Tasks;

namespace Toasts.Forms.Plugin.Abstractions
{
    public interface IToastNotificator
    {
        /// <summary>Shows a toast for the given time; true when it was tapped.</summary>
        Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration);
    }
}
