#pragma warning disable 1591

namespace KNmIntueBD.ServiceReference {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmIntueWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmIntueWCF {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIntueWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmIntueWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIntueWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmIntueWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIntueWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmIntueWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIntueWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmIntueWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIntueWCF/AS_GetParams", ReplyAction="http://kactus/IKNmIntueWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIntueWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmIntueWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIntueWCF/AS_Execute", ReplyAction="http://kactus/IKNmIntueWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIntueWCF/ProgramLogin", ReplyAction="http://kactus/IKNmIntueWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIntueWCF/Generic", ReplyAction="http://kactus/IKNmIntueWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIntueWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmIntueWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIntueWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmIntueWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIntueWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmIntueWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIntueWCF/GenerarRMT", ReplyAction="http://kactus/IKNmIntueWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIntueWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmIntueWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmIntueWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmIntueWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}

#pragma warning restore 1591
