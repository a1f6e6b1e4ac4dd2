// Stand-in for the Toasts.Forms.Plugin plug-in: the kinds of toast.
namespace Toasts.Forms.Plugin.Abstractions
{
    public enum ToastNotificationType
    {
        Info,
        Success,
        Warning,
        Error
    }
}
