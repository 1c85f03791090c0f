namespace RenbeTor.Models
{
    /// <summary>
    /// Connection settings checked by CheckConnectionService.SetBase. MS Access uses only
    /// DatabasePath; other database types use Server, Username, Password and DatabaseName.
    /// </summary>
    public class BaseConfiguration
    {
        public RenbeTor.Helpers.ProgramsForSinchronization SynchronizedProgram { get; set; }
        public RenbeTor.Helpers.DatabaseType DatabaseType { get; set; }
        public string DatabasePath { get; set; }
        public string Server { get; set; }
        public string Password { get; set; }
        public string DatabaseName { get; set; }
        public string Username { get; set; }


    }

}
