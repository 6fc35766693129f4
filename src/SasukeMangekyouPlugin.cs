/*
 * The BepInEx entry point. Awake stores the instance and starts logging first, so code run during
 * setup can reach both. It then builds the survivor, then the content packs, and then registers
 * console commands.
 */
using BepInEx;
using R2API.Utils;
using SasukeMangekyouMod.Survivors.SasukeMangekyou;

namespace SasukeMangekyouMod
{
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class SasukeMangekyouPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.Quanenia.SasukeMangekyou";
        public const string MODNAME = "SasukeMangekyou";
        public const string MODVERSION = "1.0.0";

        public static SasukeMangekyouPlugin instance;

        private void Awake()
        {
            instance = this;
            Log.Init(Logger);

            new SasukeMangekyouSurvivor().Initialize();
            new Modules.ContentPacks().Initialize();
            CommandHelper.AddToConsoleWhenReady();
        }
    }
}
