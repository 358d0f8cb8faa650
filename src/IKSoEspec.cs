/*
 * Declares the COM-visible contract that COM clients use to reach the KSoEspec component.
 * Set_Appserver chooses the server and ProgramLogin opens a session. The remaining methods pass
 * variant arrays and strings through to a remote service. Parameters typed object let COM callers
 * hand over variant arrays, which the implementation casts to object[] where the service expects
 * arrays.
 */
using System;
using System.Runtime.InteropServices;
using KSoEspecBD;

namespace KSoEspecBD
{    
    [ComVisible(true),Guid("CE9B59F4-22F8-4D18-8A28-D85B811F3E08")]
    public interface IKSoEspec
    {
        void Set_Appserver(string host, string port);
        #region "IKI2MstClientes"
        // METODO PARA INICIO DE SESION APLICATIVO
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        #endregion

        #region "KI2REPSRVWCF    "

        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);


        /// <summary>
        /// Este método ejecuta sql.
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <param name="pStError"></param>
        /// <returns></returns>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        #endregion
    }
}
