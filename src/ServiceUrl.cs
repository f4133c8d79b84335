/*
 * Exposes two app settings as read-only properties, read from configuration on every access; a
 * missing key makes ToString throw.
 */
using System.Configuration;

namespace LB_Addins_Updater_Application
{
    public static class ServiceUrl
    {
        public static string WCFServiceURL
        {
            get 
            {
                return ConfigurationManager.AppSettings["GalleVikCDWSUrl"].ToString();
            }
        }

        public static string NetWorkPath
        {
            get 
            {
                return ConfigurationManager.AppSettings["NetworkPath"].ToString();
            }
        }


    }
}
