/*
 * Two launch kinds with fixed values: Browser is 0 and App is 1.
 */
namespace CoreNew.Enums
{
    public enum LauchType
    {
        Browser = 0,
        App = 1
    }
}
