/*
 * Platform hook that returns the app's version as a string.
 */
namespace BrireRel.Dependency
{
    public interface IAppVersion
    {
        string GetVersion();
    }
}
