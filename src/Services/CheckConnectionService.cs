using System;
using RenbeTor.Helpers.Interfaces;
using RenbeTor.Models;
using RenbeTor.DataLayers;
using RenbeTor.Helpers;

namespace RenbeTor.Services
{
    /// <summary>
    /// Служба, чтобы проверить подключение к базе данных
    /// </summary>
    public class CheckConnectionService
    {
        private Settings config;
        /// <summary>
        /// Initializes a new instance of the <see cref="CheckConnectionService"/> class.
        /// </summary>
        /// <param name="config">The settings.</param>
        public CheckConnectionService(Settings config)
        {
            this.config = config;
        }
        /// <summary>
        /// Gets or sets the data layer.
        /// </summary>
        /// <value>
        /// The data layer.
        /// </value>
        public RenbeTor.Helpers.IDataLayer DataLayer { get; set; }

        /// <summary>
        /// Is correct settings.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="tempConf">The temporary conf.</param>
        /// <returns></returns>
        public bool? IsCorrectSettings(IConnectionService connection, BaseConfiguration tempConf)
        {
            // Returns null when the base could not be set up, otherwise whether the connection
            // opened.
            bool? isOpen = null;
            if (SetBase(tempConf))
            {
                connection.Open();
                isOpen = connection.IsOpen;
            }
            return isOpen;
        }
    

        /// <summary>
        /// Sets the base.
        /// </summary>
        /// <param name="tempConf">The temporary conf.</param>
        /// <returns></returns>
        public bool SetBase(BaseConfiguration tempConf)
        {
            // Stays true on the built-in program path, where no connection is tested.
            bool result = true;
            if (tempConf.SynchronizedProgram == ProgramsForSinchronization.Others)
            {
                DataLayer = new DataLayer(config);
                DataLayer.LoadBase();
            }
            else
            {
                DataLayer = new DBDataLayer(config);
                Database tempDB  ;
                if (tempConf.DatabaseType == DatabaseType.MSAccess)
                {
                    try
                    {
                        // Only NullReferenceException is treated as bad settings. Any other
                        // exception reaches the caller.
                        tempDB = new Database(tempConf.DatabasePath);
                    }
                    catch (NullReferenceException)
                    {
                        return false;
                    }
                }
                else
                {
                    try
                    {
                        tempDB = new Database(tempConf.Server, tempConf.Username, tempConf.Password, tempConf.DatabaseName, tempConf.DatabaseType);
                    }
                    catch (NullReferenceException)
                    {
                        return false;
                    }
                    

                }
                try
                {
                    result = tempDB.TestConnection();
                }
                catch (NullReferenceException)
                {
                    return false;
                }
                try
                {
                    // A load failure is logged and returned as false.
                    if (result)
                    {
                        (DataLayer as DBDataLayer).DB = tempDB;
                        DataLayer.LoadBase();

                    }
                }
                catch (Exception)
                {
                    ErrorLogService.ErrorLog("Can't load base", this.GetType() + ".LoadBase");
                    result = false;
                }
            }
            return result;
        }
    }
}
