#pragma warning disable 1591

namespace LB_Addins_Updater_Application.GalleVikAddins {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GalleVikAddinsClient : System.ServiceModel.ClientBase<IGalleVikAddins>, IGalleVikAddins {
        /// <remarks/>
        public GalleVikAddinsClient() {
        }

        /// <remarks/>
        public GalleVikAddinsClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        /// <remarks/>
        public GalleVikAddinsClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        /// <remarks/>
        public GalleVikAddinsClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        /// <remarks/>
        public GalleVikAddinsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        /// <remarks/>
        public System.IO.Stream StartDownLoading() {
            return base.Channel.StartDownLoading();
        }
    }
}

#pragma warning restore 1591
