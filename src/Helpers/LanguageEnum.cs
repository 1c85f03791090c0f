/*
 * Plain data holder pairing a Language value with a display name and a culture string.
 */
namespace RenbeTor.Helpers
{
    public class LanguageEnum
    {
        #region Properties

        public Language Index { get; set; }

        public string Name { get; set; }

        public string Culture { get; set; }

        #endregion
    }
}
