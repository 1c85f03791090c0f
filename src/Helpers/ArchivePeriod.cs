namespace RenbeTor.Helpers
{
    /// <summary>
    /// Archive period type
    /// </summary>
    public enum ArchivePeriod
    {
        /// <summary>
        /// Weekly archive
        /// </summary>
        Week,

        /// <summary>
        /// Monthly archive
        /// </summary>
        Month,

        /// <summary>
        /// Yearly archive
        /// </summary>
        Year
    }
}
