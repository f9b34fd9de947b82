// Stands in for the maker's NP service (NPService): a separate Windows service the settings page
// can switch on and that the program may install. Here it is never installed and stays off.
namespace NPService
{
    /// <summary>UserInfoControlViewModel imports it with `using static` and calls none of it.</summary>
    public static class NPHelper
    {
    }

    public static class NPServiceInstaller
    {
        /// <summary>Whether the service is switched on: never here.</summary>
        public static bool GetServiceState() => false;

        /// <summary>Switching on has no service to reach, so nothing changes.</summary>
        public static void SetServiceState(bool enabled)
        {
        }

        /// <summary>Whether the service for this app id and platform is installed: never here.</summary>
        public static bool IsInstalled(string appId, string platform) => false;
    }
}
