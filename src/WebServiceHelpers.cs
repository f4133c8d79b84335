/*
 * Builds WCF client proxies for the GalleVikAddins service and manages proxies kept in the ASP.NET
 * session. A singleton exposes GetWSInstance, which configures a secure binding, creates the
 * client for the chosen enum value, sets username credentials from app settings, lifts serializer
 * limits and opens the channel. GetExistingProxy and Dispose both read a dictionary stored in the
 * session under "proxyDir", so they need a current HttpContext with session state.
 * GetExistingProxy drops faulted or closed entries, and Dispose closes opened ones and clears the
 * session entry.
 */
using System;
using System.Collections.Generic;

using System.ServiceModel;
using System.Web.Security;
using System.Web;
using System.ServiceModel.Activation;
using System.Security.Cryptography;
using System.ServiceModel.Description;



namespace LB_Addins_Updater_Application
{
    public class WebServiceHelpers : IDisposable
    {
        public enum ServiceName
        {
            None,
            GalleVikAddins,
        }

        static WebServiceHelpers _Self;

        private WebServiceHelpers()
        {
        }

        Dictionary<string, object> proxyDir;
       
        public static WebServiceHelpers Self
        {
            get
            {
                // Created on first access and then reused for all later calls.
                if (_Self != null)
                    return _Self;
                else
                    return _Self = new WebServiceHelpers();



            }
        }


        public static System.ServiceModel.EndpointAddress GetEndpointAddress(string ServiceURL, string ServiceName)
        {
            // The parts are joined with no separator, so ServiceURL must end with "/": a base of
            // "base/" and GalleVikAddins give "base/GalleVikAddins.svc".
            return new System.ServiceModel.EndpointAddress(ServiceURL + ServiceName + ".svc");
        }
        
        object GetExistingProxy(string serviceName)
        {
                        
            dynamic retProxy = null;

            // Reassigns the shared field from the session on each call, so a lookup sees whatever
            // dictionary the current session holds.
            proxyDir = (Dictionary<string, object>)System.Web.HttpContext.Current.Session["proxyDir"];
           

            if (proxyDir != null)
            {
                try
                {
                    // A missing key makes the indexer throw KeyNotFoundException, which the catch
                    // turns into a null result.
                    retProxy = proxyDir[serviceName];

                    // State is read through dynamic, so each stored value must be a communication
                    // object.
                    if (retProxy.State == CommunicationState.Faulted || retProxy.State == CommunicationState.Closed)
                    {
                        // Removing the unusable proxy stops later lookups from returning it again.
                        proxyDir.Remove(serviceName);
                        return null;
                    }


                    return retProxy;
                }
                catch (Exception ex)
                {

                    return null;
                }
                

            }

            return retProxy;
        }


       public  static bool IsTestRun
        {
            get;
            set;
        }

        public object GetWSInstance(string ServiceURL,ServiceName serviceName)
        {
            try
            {
                dynamic proxy = null;

                WSHttpBinding binding = new WSHttpBinding();
                binding.MaxBufferPoolSize = int.MaxValue;
                binding.MaxReceivedMessageSize = int.MaxValue;
                // One-hour send and receive timeouts allow long transfers before the channel gives
                // up.
                binding.ReceiveTimeout = new TimeSpan(1, 0, 0);
                binding.SendTimeout = new TimeSpan(1, 0, 0);
                // Credentials travel in the message as a username token, while HTTPS secures the
                // transport.
                binding.Security.Mode = SecurityMode.TransportWithMessageCredential;
                binding.Security.Transport.ClientCredentialType = System.ServiceModel.HttpClientCredentialType.None;
                binding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;
                binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
              
                switch (serviceName)
                {
                    case ServiceName.GalleVikAddins:

                        proxy = new LB_Addins_Updater_Application.GalleVikAddins.GalleVikAddinsClient(binding, GetEndpointAddress(ServiceURL, serviceName.ToString()));
                        break;
                 
           
                    // ServiceName.None leaves proxy null, so the credential line below throws and
                    // the method returns null.
                    default:
                        break;

                }





              
                // This callback is process-wide and accepts a server certificate only when there
                // are no SSL policy errors. It is set again on every call.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(IgnoreCertificateErrorHandler);

                proxy.ClientCredentials.UserName.UserName = Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["GalleVikCDWSUserName"]);
                proxy.ClientCredentials.UserName.Password = Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["GalleVikCDWSPassword"]);

                // Raising MaxItemsInObjectGraph on every operation lets large object graphs
                // deserialize.
                foreach (dynamic op in proxy.Endpoint.Contract.Operations)
                {
                    op.Behaviors.Find<DataContractSerializerOperationBehavior>().MaxItemsInObjectGraph = int.MaxValue; 
                }



                // A failure to open is caught below, so callers get null instead of an exception.
                proxy.Open();



                return proxy;
            }
            catch (Exception ex)
            {

                // Every failure ends here, including unknown services, bad settings and open
                // errors.
                return null;
            }
        }

        /// <summary>
        /// Handler for Validation of Certificates/Endpoints.
        /// </summary>
        /// <param name="sender">Endpoint Connection</param>
        /// <param name="certificate">Certificate with the Endpoint</param>
        /// <param name="chain">Certificate Chain for the Connection</param>
        /// <param name="sslPolicyErrors">SSL Policy Errors</param>
        /// <returns>validation of the certificates</returns>
        public  bool IgnoreCertificateErrorHandler
           (object sender,
            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }


        public void Dispose()
        {
            proxyDir = (Dictionary<string, object>)System.Web.HttpContext.Current.Session["proxyDir"];
            if (proxyDir != null)
            {

                foreach (KeyValuePair<string, object> entry in proxyDir)
                {
                    // entry is the key and value pair, so the proxy itself is reached through
                    // Value.
                    dynamic proxy = entry;

                    // Only opened proxies are closed. Faulted or already closed ones are skipped.
                    if (proxy.Value.State == CommunicationState.Opened)
                    {
                        proxy.Value.Close();

                    }


                }
            }


            // Clearing the entry makes the next GetExistingProxy call return null until a new
            // dictionary is stored.
            System.Web.HttpContext.Current.Session["proxyDir"] = null;
        }
    }
}
