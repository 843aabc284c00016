/*
 * Declares the COM interface that COM callers use to set the server address, log in and run the
 * remote operations. KNmNcmov implements it by forwarding each call to a service channel.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmNcmovBD
{
    [ComVisible(true)]
    [Guid("DAB7F4B5-555F-47A5-A64A-0D51A0BE8E44")]
    public interface IAppServerClient
    {
        /// <summary>
        /// Call this before any other member, because every other call goes through the channel it
        /// creates.
        /// </summary>
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT); 
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
