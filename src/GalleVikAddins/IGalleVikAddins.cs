#pragma warning disable 1591

namespace LB_Addins_Updater_Application.GalleVikAddins {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="GalleVikAddins.IGalleVikAddins")]
    public interface IGalleVikAddins {
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute()]
        System.IO.Stream StartDownLoading();
    }
}

#pragma warning restore 1591
