	

/*
 * Contract for launching from an argument array, reporting success as a bool.
 */
namespace CoreNew
{
    public interface IAppLauncher
    {

        bool LaunchByApp(object[] args);
    }
}
