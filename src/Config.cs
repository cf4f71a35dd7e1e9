using System.Configuration;

namespace Access
{
    public class Config
    {
        public static string DBSQLServer
        {
            // Returns null when the appSettings key is absent; DataAccess reads this once per
            // instance.
            get
            {
                string s = (string)ConfigurationSettings.AppSettings["DB"];
                return s;
            }
        }
        public static string LogDataBase
        {
            get
            {
                string s = (string)ConfigurationSettings.AppSettings["Log"];
                return s;
            }
        }
    }
}
