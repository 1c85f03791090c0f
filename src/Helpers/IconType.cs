namespace RenbeTor.Helpers
{
    /// <summary>
    /// Icon type
    /// </summary>
    public enum IconType
    {
        /// <summary>
        /// Default icon with missed count
        /// </summary>
        DefaultIcon,

        /// <summary>
        /// Missed calls count icon
        /// </summary>
        MissedIcon,

        /// <summary>
        /// Without missed calls count icon
        /// </summary>
        EmptyIcon
    }
}
