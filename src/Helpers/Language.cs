namespace RenbeTor.Helpers
{
    /// <summary>
    /// Language type
    /// </summary>
    public enum Language
    {
        /// <summary>
        /// Bulgarian language
        /// </summary>
        Bulgarian,

        /// <summary>
        /// English language
        /// </summary>
        English,

        /// <summary>
        /// Russian language
        /// </summary>
        Russian
    }
}
