namespace RenbeTor.Helpers.Interfaces
{
    using System.Windows.Input;

    /// <summary>
    /// Main interface
    /// </summary>
    public interface IMain
    {
        /// <summary>
        /// Gets exit command
        /// </summary>
        ICommand ExitCommand { get; }

        /// <summary>
        /// Gets or sets data layer
        /// </summary>
        IDataLayer DataBase { get; set; }

        /// <summary>
        /// Gets or sets connection service
        /// </summary>
        IConnectionService ConnectionService { get; set; }
    }
}
