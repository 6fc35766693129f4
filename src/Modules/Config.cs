/*
 * Binds a setting in the plug-in's BepInEx config file under the given section and name, with its
 * default and description.
 */
using BepInEx.Configuration;

namespace SasukeMangekyouMod.Modules
{
    public static class Config
    {
        public static ConfigEntry<T> BindAndOptions<T>(string section, string name, T defaultValue, string description, bool restartRequired)
            => SasukeMangekyouPlugin.instance.Config.Bind(section, name, defaultValue, description);
    }
}
