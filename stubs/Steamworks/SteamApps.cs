// Stand-in for the Steam client: no Steam runs here. The game language comes from a setting.
namespace Steamworks
{
    public static class SteamApps
    {
        /// <summary>The language the Steam client would report: the setting STEAM_LANGUAGE
        /// (for example "spanish"), or "" when it is unset.</summary>
        public static string GetCurrentGameLanguage()
        {
            return System.Environment.GetEnvironmentVariable("STEAM_LANGUAGE") ?? "";
        }
    }
}
