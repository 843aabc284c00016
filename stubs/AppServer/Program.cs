// Stand-in for the application server, which can't be had here: it hosts IKNmNcmovWCF at the
// address that ServiceWrapper dials and computes each answer from the call and its session.
// Usage: AppServer.exe port [user=password ...]
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmNcmovBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmNcmovWCF : IKNmNcmovWCF
    {
        private static Dictionary<string, string> users;
        // Providers' data packets and parameters, kept for as long as the process runs.
        private static readonly Dictionary<string, object> packets = new Dictionary<string, object>();
        private static readonly Dictionary<string, object> providerParams = new Dictionary<string, object>();
        private string user;
        private string company = "";
        private string program;

        public static ServiceHost Start(int port, params string[] logins)
        {
            users = logins.Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(l => l[0], l => l[1]);
            ServiceHost host = new ServiceHost(typeof(KNmNcmovWCF));
            KnownTypesSerializer.Apply(host.AddServiceEndpoint(typeof(IKNmNcmovWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKNmNcmovWCF").Contract);
            host.Open();
            return host;
        }
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("Listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
        private static string Show(object value)
        {
            object[] items = value as object[];
            if (items != null) return "[" + string.Join(", ", items.Select(Show)) + "]";
            byte[] packet = value as byte[];
            return packet != null ? packet.Length + " bytes" : Convert.ToString(value);
        }
        /// <summary>Prints the call; every operation but ProgramLogin needs a logged-in session.</summary>
        private void Call(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Show)) + ")");
            if (user == null && operation != "ProgramLogin") throw new FaultException(operation + ": the session has not logged in");
        }
        private static object Held(string providerName)
        {
            lock (packets)
            {
                if (!packets.ContainsKey(providerName)) throw new FaultException("Provider " + providerName + " is not held");
                return packets[providerName];
            }
        }
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin", (object)pDataIN);
            string name = Convert.ToString(pDataIN[0]), password;
            bool accepted = pDataIN.Length > 1 && users.TryGetValue(name, out password) && password == Convert.ToString(pDataIN[1]);
            user = accepted ? name : null;
            pDataOUT = accepted ? new object[] { name } : new object[0];
            pStError = accepted ? "" : "User " + name + " was refused";
            return accepted ? 1 : 0;
        }
        /// <summary>Answers with the items it got, followed by the session's user and company.</summary>
        private int Query(string operation, object[] pDataIN, out object[] pDataOUT)
        {
            Call(operation, (object)pDataIN);
            pDataOUT = pDataIN.Concat(new object[] { user, company }).ToArray();
            return pDataIN.Length;
        }
        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            return Query("Generic", pDataIN, out pDataOUT);
        }
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            return Query("EjecutarSQL", pDataIN, out pDataOUT);
        }
        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
            program = pStCodProg;
        }
        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
        }
        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }
        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
            company = Convert.ToString(pDataIN[0]);
        }
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (packets) packets[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object packet = Held(ProviderName);
            RecsOut = ((byte[])packet).Length;
            object kept;
            lock (packets) if (providerParams.TryGetValue(ProviderName, out kept)) Params = kept as object[] ?? new[] { kept };
            return packet;
        }
        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            Held(ProviderName);
            return Data;
        }
        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (packets) return packets.Keys.ToArray<object>();
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName, OwnerData);
            Held(ProviderName);
            object kept;
            lock (packets) providerParams.TryGetValue(ProviderName, out kept);
            return kept;
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            Held(ProviderName);
            return Row;
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Held(ProviderName);
            lock (packets) providerParams[ProviderName] = Params;
        }
    }
}
