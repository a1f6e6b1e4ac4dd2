/*
 * Platform hook through which shared code can ask the app to close.
 */
namespace BrireRel.Dependency
{
    public interface IAndroidMethods
    {
        void CloseApp();
    }
}
