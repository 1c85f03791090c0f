namespace RenbeTor.Helpers
{
    /// <summary>
    /// Type of programs for sinchronization 
    /// </summary>
    public enum ProgramsForSinchronization
    {
        /// <summary>
        /// Other programs for sinchronization
        /// </summary>
        Others,

        /// <summary>
        /// Warehouse Pro Database for sinchronization 
        /// </summary>
        WarehousePro,

        /// <summary>
        /// Warehouse Light Database for sinchronization 
        /// </summary>
        WarehouseLight,

        /// <summary>
        /// EntryPro Database for sinchronization 
        /// </summary>
        EntryPro,

        /// <summary>
        /// HotelPro Database for sinchronization 
        /// </summary>
        HotelPro
    }
}
