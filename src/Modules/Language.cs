namespace SasukeMangekyouMod.Modules
{
    // Text for the game's tokens; without a language named, English.
    public static class Language
    {
        public static void Add(string token, string text) => Add(token, text, "en");

        public static void Add(string token, string text, string language) => RoR2.Language.GetOrCreateLanguage(language).SetStringByToken(token, text);
    }
}
