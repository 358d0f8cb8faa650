using System;
using System.ServiceModel;
using System.CodeDom.Compiler;

namespace KSoEspecBD.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKSoEspecWCF", SessionMode = SessionMode.Required)]
    public interface IKSoEspecWCF
    {
        [OperationContract(Action = "http://kactus/IKSoEspecWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKSoEspecWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        [OperationContract(Action = "http://kactus/IKSoEspecWCF/AS_GetRecords", ReplyAction = "http://kactus/IKSoEspecWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        [OperationContract(Action = "http://kactus/IKSoEspecWCF/AS_DataRequest", ReplyAction = "http://kactus/IKSoEspecWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        [OperationContract(Action = "http://kactus/IKSoEspecWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKSoEspecWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        [OperationContract(Action = "http://kactus/IKSoEspecWCF/AS_GetParams", ReplyAction = "http://kactus/IKSoEspecWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        [OperationContract(Action = "http://kactus/IKSoEspecWCF/AS_RowRequest", ReplyAction = "http://kactus/IKSoEspecWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        [OperationContract(Action = "http://kactus/IKSoEspecWCF/AS_Execute", ReplyAction = "http://kactus/IKSoEspecWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        #region "IKSoSocCotizacion"
        [OperationContract(Action = "http://kactus/IKSoEspecWCF/ProgramLogin", ReplyAction = "http://kactus/IKSoEspecWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        Int32 ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        #endregion
        #region "IKI2MstClientes"

        [OperationContract(Action = "http://kactus/IKSoEspecWCF/Generic", ReplyAction = "http://kactus/IKSoEspecWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        Int32 Generic(object[] pDataIN, out object[] pDataOUT);
        #endregion
        #region "KI2REPSRVWCF    "

        [OperationContract(Action = "http://kactus/IKSoEspecWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKSoEspecWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        [OperationContract(Action = "http://kactus/IKSoEspecWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKSoEspecWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        [OperationContract(Action = "http://kactus/IKSoEspecWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKSoEspecWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        [OperationContract(Action = "http://kactus/IKSoEspecWCF/GenerarRMT", ReplyAction = "http://kactus/IKSoEspecWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKSoEspecWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKSoEspecWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKSoEspecWCF/EjecutarSQL", ReplyAction = "http://kactus/IKSoEspecWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        Int32 EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        #endregion
    }
}
