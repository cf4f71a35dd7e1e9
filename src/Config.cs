/*
 * Exposes the "DB" and "Log" appSettings entries, read again on each access; a missing key yields
 * null.
 */
using System.Configuration;

namespace Access
{
    public class Config
    {
        public static string DBSQLServer
        {
            get
            {
                return ConfigurationSettings.AppSettings["DB"];
            }
        }
        public static string LogDataBase
        {
            get
            {
                return ConfigurationSettings.AppSettings["Log"];
            }
        }
    }
}
