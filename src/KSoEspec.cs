/*
 * Exposes a COM object that relays IAppServer calls and a set of application calls to a
 * session-based WCF service through the single channel held in com. A caller must first run
 * Set_Appserver, which records host and port and builds the channel, and then ProgramLogin, whose
 * input is stored so the session can be replayed later. Each method calls the same-named operation
 * on the channel, casting variant arguments to object[] where the service takes arrays, and
 * reports most failures as COMException. On CommunicationException some methods call
 * InicializaServer, which rebuilds the channel and logs in again, then repeat the call once; the
 * others only report the error. Dispose closes the channel, or aborts it when it is faulted.
 */
using System.Runtime.InteropServices;
using Midas;
using System;
using KactusDiscovery;
using System.ServiceModel;

namespace KSoEspecBD
{
    /// <summary>
    /// COM clients create this class by the ProgId and GUID below; AutoDual also publishes a class
    /// interface, so its public members are reachable through both early and late binding.
    /// </summary>
    [ComVisible(true),
     ClassInterface(ClassInterfaceType.AutoDual),
     Guid("CA623579-2D23-4ABE-8F3D-05C9D1EA5E2F"),
     ProgId("KSoEspecBD.KSoEspec")]
    public class KSoEspec : IKSoEspec, IAppServer, IDisposable
    {
        #region "Miembros de la interfaz IAppServer"

        /// <summary>
        /// Stays null until Set_Appserver runs, so a call made before that fails inside its try
        /// block and reaches the caller as a COMException.
        /// </summary>
        private ServiceReference.IKSoEspecWCF com;
        /// <summary>
        /// Last input passed to ProgramLogin, kept so InicializaServer can log in again on a new
        /// channel.
        /// </summary>
        private object g_data_in = null;
        /// <summary>
        /// These two receive the output and error text of a replayed login; the error text becomes
        /// the COMException message when that login returns 1.
        /// </summary>
        private object g_data_out = null;
        private string g_Txterror = null;
        /// <summary>
        /// Address pair from the latest Set_Appserver, reused by InicializaServer when it rebuilds
        /// the channel.
        /// </summary>
        private string g_host = null;
        private string g_port = null;

        /// <summary>
        /// On CommunicationException the session is rebuilt and the delta is sent once more. If
        /// that second call fails too, its exception leaves this method unwrapped, because a catch
        /// block's own exceptions are not handled by its sibling catches.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            try
            {
                object varrResult;
                varrResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, which a COM caller receives as a Null variant
                // rather than an Empty one.
                if (varrResult == null)
                    return System.DBNull.Value;
                return varrResult;
            }
            catch (FaultException ex)
            {
                // This catch comes before CommunicationException because FaultException derives
                // from it; a fault raised by the service is passed on with its own message and
                // does not trigger a reconnect and resend.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object varrResult;
                varrResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (varrResult == null)
                    return System.DBNull.Value;
                return varrResult;
            }
            catch (TimeoutException ex)
            {
                // The server may have applied the delta already, so it is not sent again; the
                // session is rebuilt for the next call.
                this.InicializaServer();
                // The text is the exception's type name followed directly by the fixed Message
                // field, not the timeout's own message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                // Any other failure, such as a NullReferenceException when com is unset, is
                // reported as the type name joined to its message with no separator.
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
            string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            // The service takes an array, so Params is normalised first. DBNull has already become
            // "" and ends up as [""]. An object[] is passed as it is. Any other value, null
            // included, is wrapped in a one-element array; for example, 5 becomes [5].
            object[] lObjParams;
            if (Params is object[] && !(Params is DBNull))
                lObjParams = (object[])Params;
            else
            {
                lObjParams = new object[1];
                lObjParams[0] = Params;
            }
            try
            {
                object result;
                result = com.AS_GetRecords(ProviderName,
                    Count, out RecsOut, Options, CommandText, ref lObjParams, ref OwnerData);
                // The ref Params returned to the caller is an empty string on every success path;
                // whatever the service writes into lObjParams is not copied back.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object result;
                result = com.AS_GetRecords(ProviderName,
                    Count, out RecsOut, Options, CommandText, ref lObjParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Here a timed-out read is sent again after the session is rebuilt, whereas
                // AS_ApplyUpdates only reports its timeout.
                this.InicializaServer();
                object result;
                result = com.AS_GetRecords(ProviderName,
                    Count, out RecsOut, Options, CommandText, ref lObjParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] lobjData;
            // Data must be DBNull or an object[]; DBNull is sent as [""] and a null Data goes on
            // as a null array. The cast runs before the try, so any other type leaves as an
            // InvalidCastException rather than a COMException.
            if (!(Data is DBNull))
                lobjData = (object[])Data;
            else
            {
                lobjData = new object[1];
                lobjData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, lobjData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // Only a communication failure is retried; a timeout is reported without
                // rebuilding the session.
                return com.AS_DataRequest(ProviderName, lobjData);
                
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry as AS_DataRequest: reconnect, log in again, then call once
                // more.
                this.InicializaServer();
                return com.AS_GetProviderNames();

            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is passed on as received, without the array conversion applied to Data and
                // Params elsewhere.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // AS_Execute never reconnects: a communication failure is reported with that
                // exception's own message, and the channel is left as it is.
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Fixed notice appended after the exception type name for timeouts and for communication
        /// errors in methods that do not retry.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #endregion

        #region "Metodos de la interfaz"
        #endregion

        #region "IKI2MstClientes"

        // método para servicio de login de programas
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, even if the login then fails, so InicializaServer always
                // replays the most recent input; when InicializaServer calls this method, the
                // field is assigned its own value.
                g_data_in = p_data_in;
                object[] objparametros_out;
                // The cast is inside the try, so a non-array input is reported as a COMException
                // carrying the cast error's message.
                Int32 returncode = com.ProgramLogin((object[])p_data_in, out objparametros_out , out p_txtError);
                p_data_out = objparametros_out;
                return returncode;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // Connection and timeout failures are not thrown but returned as code 1, with the
                // error text and a p_data_out of boxed 0 rather than an array. InicializaServer
                // relies on this 1 to raise its COMException.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception Ex)
            {
                // Unlike most methods here, only the message is used, without the exception type
                // name.
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
        }

        //aca EMPIEZAN LOS METODOS
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lstdataIN;
            // DBNull input is sent as [""]; any other value must be an object[], and since the
            // cast is outside the try, a wrong type escapes as an InvalidCastException.
            if (pDataIN is DBNull)
            {
                lstdataIN = new object[1];
                lstdataIN[0] = "";
            }
            else
                lstdataIN = (object[])pDataIN;

            try
            {
                object[] newDataOUT;
                Int32 lR= com.Generic(lstdataIN, out newDataOUT);
                pDataOUT = newDataOUT;
                return lR;
                
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic does not reconnect; a lost channel is reported with the fixed Message
                // text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);

            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);

            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }
        #endregion

        #region "KI2REPSRVWCF    "

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Methods in this region separate the type name from the text with two spaces and
                // do not reconnect, so any channel failure is only reported.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +"  " + Message);

            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  "+ Message);

            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }


        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] newDataOUT;
                // Casting inside the try means a non-array pArrPrograma is reported as a
                // COMException naming InvalidCastException; pDataOUT is set only when the call
                // succeeds.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out newDataOUT );
                   pDataOUT = newDataOUT;
             

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }




        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The service's return code is passed back unchanged; a wrong input type surfaces
                // as a COMException naming InvalidCastException.
                return com.GenerarRMT((object[])pDataIN);

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                    throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }


        public void AsignaEmpresa(object pDataIN )
        {
            try
            {
                // No result comes back, so success is known only from the absence of a
                // COMException.
                com.AsignaEmpresa((object[])pDataIN);

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }

        }


        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] newDataOUT;
                Int32 lR = com.EjecutarSQL((object[])pDataIN, out newDataOUT, out pStError);
                pDataOUT = newDataOUT;
                return lR;

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object[] newDataOUT;
                // After a connection failure the whole statement is sent again, while a timeout is
                // not repeated. A failure of this second attempt leaves the method as the raw
                // exception.
                Int32 lR = com.EjecutarSQL((object[])pDataIN, out newDataOUT, out pStError);
                pDataOUT = newDataOUT;
                return lR;

            }
            catch (TimeoutException ex)
            {
                // The server may have run the statement already, so it is not repeated; the
                // session is rebuilt for the next call.
                this.InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);

            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// The constructor opens no channel, so Set_Appserver must run before any other member is
        /// called.
        /// </summary>
        public KSoEspec()
        {
        }

        #region "Metodos personalizados"

        /// <summary>
        /// Re-creates the channel from the last address pair stored by Set_Appserver, then replays
        /// the last login input saved in g_data_in. Both must have been set by earlier calls, so
        /// retries only work after Set_Appserver and a ProgramLogin. A login result of 1 becomes a
        /// COMException carrying the error text, so the retry after this call never runs.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_host, g_port);
            // If ProgramLogin itself throws, for example a COMException built from a
            // FaultException, that exception leaves InicializaServer, and the caller's retry is
            // skipped as well.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        #endregion

        #region Codigo fijo

        /// <summary>
        /// The two values are kept so that InicializaServer can rebuild the channel with them
        /// later. Each call aborts the previous channel before replacing it.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            if (com != null)
                ((System.ServiceModel.IClientChannel)com).Abort();
            // g_host and g_port are recorded before this line, so they hold the latest values even
            // if building the new channel throws.
            com = new ServiceWrapper<ServiceReference.IKSoEspecWCF>(host, port). Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // A faulted channel is aborted because calling Close on a faulted WCF channel throws;
            // otherwise Close lets the session end normally. Nothing is done when com is null.
            if (com != null)
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                    ((System.ServiceModel.ICommunicationObject)com).Close();
        }
        #endregion
    }
}
