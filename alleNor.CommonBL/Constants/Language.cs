namespace alleNor.CommonBL.Constants
{
    /// <summary>
    /// The user interface languages of the alleNor programs.
    /// </summary>
    public enum Language
    {
        English,
        German
    }

    public static class LanguageExtensions
    {
        /// <summary>
        /// The IETF language tag, as CultureInfo takes it.
        /// </summary>
        public static string GetLanguageCode(this Language language)
        {
            switch (language)
            {
                case Language.German:
                    return "de";
                default:
                    return "en";
            }
        }

        /// <summary>
        /// The language's name in that language, as the languages menu shows it.
        /// </summary>
        public static string GetLanguageName(this Language language)
        {
            switch (language)
            {
                case Language.German:
                    return "Deutsch";
                default:
                    return "English";
            }
        }
    }
}
