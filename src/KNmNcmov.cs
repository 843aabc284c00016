/*
 * Exposes a COM class that forwards each interface call to a remote service channel and turns
 * every .NET error into a COMException for the COM caller. Set_Appserver must run first: it saves
 * host and port and builds the channel that all other members use. ProgramLogin saves its input.
 * After a lost connection, several members use that saved input to rebuild the channel and log in
 * again through InicializaServer, then either repeat the call once or report the failure. Input
 * arrives as COM variants and is cast to object[] before it is sent.
 */
using Microsoft.CSharp;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmNcmovBD
{
    /// <summary>
    /// AutoDual gives COM clients a class interface with these members, reachable under the ProgId
    /// below.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("81E59F9A-B60F-426B-9B36-E2F1E5F5DFD7")]
    [ProgId("KNmNcmovBD.KNmNcmov")]
    public class KNmNcmov : IAppServerClient, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel built by Set_Appserver and null until then. A member called earlier fails with a
        /// NullReferenceException, which the general catch wraps in a COMException.
        /// </summary>
        private KNmNcmovBD.ServiceReference.IKNmNcmovWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call. InicializaServer repeats the login with it.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output and error text of the login repeated by InicializaServer. The error text becomes
        /// the COMException message when that login returns 0.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused when the channel is rebuilt.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Spanish notice that the inactivity time was exceeded and the user must log in again. It
        /// is appended to the exception type name when a call times out and, in some members, when
        /// the connection is lost.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// COM creation needs this public parameterless constructor. The object can do nothing
        /// until Set_Appserver has run.
        /// </summary>
        public KNmNcmov() { }
        /// <summary>
        /// Rebuilds the channel from the address values saved by Set_Appserver, then repeats the
        /// login with the input saved by the last ProgramLogin call. A login that fails (0, which
        /// ProgramLogin also returns on its own connection failure) stops the retry with a COM
        /// error carrying its error text.
        /// </summary>
        private void InicializaServer() 
        {
            this.Set_Appserver(this.g_host, this.g_port);
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 0) 
            {
                throw new COMException(this.g_Txterror);
            }
        }
        #region "Interfaz del KNmNcmov"
        #region "AppServer"
        /// <summary>
        /// A FaultException keeps only its message. Any other unexpected exception gets its type
        /// name put before the message. An exception from the repeated call inside a catch clause
        /// leaves the method as thrown, because sibling catch clauses do not see it.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object dataset;
            // A null or DBNull result always becomes DBNull.Value, so the COM side gets an empty
            // variant rather than a null reference. A timed-out delta may have been applied already,
            // so it is not sent again: the session is restored and the timeout reported.
            try { dataset = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); if (dataset == null || dataset == DBNull.Value) return DBNull.Value; else return dataset; }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { InicializaServer(); dataset = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); if (dataset == null || dataset == DBNull.Value) return DBNull.Value; else return dataset; }
            catch (TimeoutException ex) { InicializaServer(); throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        /// <summary>
        /// Unlike the update call, a timeout here also leads to a new login and one repeated read.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object dataset;
            if (CommandText == null) CommandText = "";
            // DBNull parameters become an empty string, and the next step wraps any value that is
            // not an array. DBNull gives { "" }, a single value 5 gives { 5 }, and an object[] is
            // passed through unchanged.
            if (Params is DBNull) Params = "";
            object[] param;
            if (Params is object[]) param = (object[])Params;
            else { param = new object[1]; param[0] = Params; }
            // After a successful call Params holds the parameters that the server handed back.
            try { dataset = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData); Params = param; return dataset; }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { InicializaServer(); dataset = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData); Params = param; return dataset; }
            catch (TimeoutException ex) { InicializaServer(); dataset = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData); Params = param; return dataset; }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] param;
            // Any Data other than DBNull must already be an object[]. This cast sits outside the
            // try, so a wrong type reaches the caller as an InvalidCastException, not a
            // COMException. DBNull is sent as { "" }.
            if (!(Data is DBNull)) param = (object[])Data;
            else { param = new object[1]; param[0] = ""; }
            try { return com.AS_DataRequest(ProviderName, param); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { InicializaServer(); return com.AS_DataRequest(ProviderName, param); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        /// <summary>
        /// Here and in the next two members, only a lost connection triggers a new login and one
        /// repeated call. A timeout is reported with the inactivity notice and the call is not
        /// repeated.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try { return com.AS_GetProviderNames(); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { InicializaServer(); return com.AS_GetProviderNames(); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try { return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { InicializaServer(); return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try { return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { InicializaServer(); return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        /// <summary>
        /// The only AppServer member that never reconnects. A lost connection is reported with its
        /// own message instead of the inactivity notice.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try { com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        #endregion
        #region "Funciones del KNmNcmov"
        /// <summary>
        /// Ejecuta el login de programas
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            // Saved before the call, so even a failed login leaves its input for InicializaServer.
            g_data_in = p_data_in;
            // The variant must hold an object[]. The server's output array is returned as a plain
            // object.
            try { object[] dataIN = (object[])p_data_in; object[] res; int ret = com.ProgramLogin(dataIN, out res, out p_txtError); p_data_out = res; return ret; }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { p_data_out = 0; p_txtError = ex.Message; return 0; }
            catch (TimeoutException ex) { p_data_out = 0; p_txtError = ex.Message; return 0; }
            catch (Exception ex) { throw new COMException(ex.Message); }
        }
        /// <summary>
        /// Ejecuta las consultas genéricas
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIN;
            // DBNull input is sent as { "" }. Anything else must be an object[], and this cast
            // lies outside the try.
            if (pDataIN is DBNull) { dataIN = new object[1]; dataIN[0] = ""; }
            else dataIN = (object[])pDataIN;
            // No reconnect here: a lost connection and a timeout both report the inactivity
            // notice.
            try { object[] res; int ret = com.Generic(dataIN, out res); pDataOUT = res; return ret; }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }
        /// <summary>
        /// Returns the server's date. This member and the next four never reconnect, and they put
        /// two spaces between the exception type name and the message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try { return com.BuscarFechaServidor(); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try { com.ActualizarSalidas(pStCodProg); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            // The cast sits inside the try, so input that is not an object[] arrives as a
            // COMException that starts with the InvalidCastException type name. The same holds for
            // the next two members.
            try { object[] indata = (object[])pArrPrograma; object[] res; com.BuscarPathProgramaArreglo(indata, pStParams, pStTipUsua, pStCodUsua, out res); pDataOUT = res; }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        public int GenerarRMT(object pDataIN)
        {
            try { object[] indata = (object[])pDataIN; return com.GenerarRMT(indata); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try { object[] indata = (object[])pDataIN; com.AsignaEmpresa(indata); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // Follows the update pattern. A lost connection logs in again and runs the statement
            // once more, while a timeout logs in again but reports the timeout without repeating
            // the statement.
            try { object[] indata = (object[])pDataIN; object[] resp; int ret = com.EjecutarSQL(indata, out resp, out pStError); pDataOUT = resp; return ret; }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { InicializaServer(); object[] indata = (object[])pDataIN; object[] resp; int ret = com.EjecutarSQL(indata, out resp, out pStError); pDataOUT = resp; return ret; }
            catch (TimeoutException ex) { InicializaServer(); throw new COMException(ex.GetType().FullName + "  " + this.Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        #endregion
        #endregion
        #region "Funciones para llamar al webservice"
        public void Set_Appserver(string host, string port) 
        {
            this.g_host = host;
            this.g_port = port;
            // Aborts the previous channel, if any, and replaces it. Both values are kept so that
            // InicializaServer can rebuild the same channel after a failure.
            if (this.com != null) ((IClientChannel)this.com).Abort();
            // Builds a wrapper for host and port and keeps only its Channel as the proxy for every
            // call.
            this.com = new KactusDiscovery.ServiceWrapper<KNmNcmovBD.ServiceReference.IKNmNcmovWCF>(host, port).Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e) { }
        #endregion
        public void Dispose() 
        {
            // There is nothing to release when Set_Appserver was never called. The field is not
            // cleared afterwards.
            if (com != null) {
                // A faulted channel cannot be closed normally, because Close would throw, so it is
                // aborted. Any other state gets a graceful Close.
                if (((IClientChannel)com).State == CommunicationState.Faulted) { ((IClientChannel)com).Abort(); } 
                else { ((IClientChannel)com).Close(); }
            }
        }
    }
}
