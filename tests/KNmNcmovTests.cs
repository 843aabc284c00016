/*
 * Exercises KNmNcmov through the calls a COM client makes, against the AppServer host started in
 * the constructor on a free loopback port with the single login ana=secret. xUnit builds a new
 * instance of this class for each test, so every test gets its own client, host and provider name;
 * the host's provider tables are static and outlive the host. Dispose closes the client and aborts
 * the host. Tests of lost connections restart the host on the same port. Timeout tests reach the
 * client's private channel field by reflection and redirect Console, because the host prints each
 * call before it answers.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using KNmNcmovBD;
using Xunit;

/// <summary>
/// Calls KNmNcmov as a COM client does, against the stand-in server hosted in this process.
/// </summary>
public class KNmNcmovTests : IDisposable
{
    /// <summary>
    /// The expected tail of the COMException message when a call times out or loses its connection
    /// without reconnecting; tests put the exception's type name in front of it, with zero or two
    /// spaces depending on the method.
    /// </summary>
    private const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    private readonly int port;
    private ServiceHost host;
    private readonly KNmNcmov server = new KNmNcmov();
    // The stand-in keeps providers for the whole process, so each test uses a provider of its own.
    private readonly string provider = Guid.NewGuid().ToString();
    private readonly byte[] packet = { 1, 2, 3 };

    public KNmNcmovTests()
    {
        // Port 0 lets the OS pick a free loopback port. The listener is stopped at once so that
        // the host can bind the port, and Restart reuses it.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // Start splits each login at its first '=', so this accepts user ana with password secret.
        host = AppServer.KNmNcmovWCF.Start(port, "ana=secret");
        server.Set_Appserver("localhost", port.ToString());
    }

    public void Dispose()
    {
        // The client is disposed before the host. Abort drops the host without waiting for open
        // sessions to end.
        server.Dispose();
        host.Abort();
    }

    private object[] Login()
    {
        object output;
        string error;
        // The host returns 1 on success and puts the accepted name in the output, so this returns
        // { "ana" }.
        Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "secret" }, out output, out error));
        return (object[])output;
    }

    /// <summary>
    /// Aborting drops this client's session, along with its login and company. The new host
    /// replaces the static user table, so Restart() with no users refuses every login. Held packets
    /// survive because they are static.
    /// </summary>
    private void Restart(params string[] users)
    {
        host.Abort();
        host = AppServer.KNmNcmovWCF.Start(port, users);
    }

    private object ApplyUpdates()
    {
        int errors;
        object owner = null;
        // The host keeps the three-byte packet as the provider's data with no errors. Most AS_
        // tests need this first, because the host rejects any provider it does not hold.
        object result = server.AS_ApplyUpdates(provider, packet, -1, out errors, ref owner);
        Assert.Equal(0, errors);
        return result;
    }

    private object GetRecords(string commandText, ref object parameters)
    {
        int recsOut;
        object owner = null;
        object data = server.AS_GetRecords(provider, -1, out recsOut, 0, commandText, ref parameters, ref owner);
        // The host reports the held packet's byte length as RecsOut, so 3.
        Assert.Equal(packet.Length, recsOut);
        return data;
    }

    private IClientChannel Channel()
    {
        // This relies on KNmNcmov holding its client channel in a private instance field named
        // com.
        return (IClientChannel)typeof(KNmNcmov).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
    }

    [Fact]
    public void ProgramLoginAcceptsAGivenUser()
    {
        Assert.Equal(new object[] { "ana" }, Login());
    }

    [Fact]
    public void Generic()
    {
        Login();
        object output;
        Assert.Equal(2, server.Generic(new object[] { "q", 7 }, out output));
        // The host echoes the inputs and appends the session's user and company. It returns the
        // input count, 2. Company stays "" until AsignaEmpresa sets it.
        Assert.Equal(new object[] { "q", 7, "ana", "" }, output);
    }

    [Fact]
    public void BuscarFechaServidor()
    {
        Login();
        Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas()
    {
        Login();
        // The stand-in prints each call it gets: the program code must reach it.
        StringWriter printed = new StringWriter();
        TextWriter console = Console.Out;
        // The host runs in this process, so its printout of each call lands in this writer. The
        // finally restores the console even when the call throws.
        Console.SetOut(printed);
        try { server.ActualizarSalidas("NM001"); }
        finally { Console.SetOut(console); }
        Assert.Contains("ActualizarSalidas(NM001)", printed.ToString());
    }

    [Fact]
    public void BuscarPathProgramaArreglo()
    {
        Login();
        object output;
        server.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "x=1", "A", "ana", out output);
        // Each entry is built as tipo/codigo/program?params.
        Assert.Equal(new object[] { "A/ana/NM001?x=1", "A/ana/NM002?x=1" }, output);
    }

    [Fact]
    public void GenerarRMT()
    {
        Login();
        Assert.Equal(3, server.GenerarRMT(new object[] { "a", "b", "c" }));
    }

    [Fact]
    public void AsignaEmpresaIsSeenInALaterAnswer()
    {
        Login();
        server.AsignaEmpresa(new object[] { "ACME" });
        object output;
        server.Generic(new object[] { "q" }, out output);
        // Company is kept per session, because the host creates one instance per session. It
        // therefore shows up in a later call on the same channel.
        Assert.Equal(new object[] { "q", "ana", "ACME" }, output);
    }

    [Fact]
    public void EjecutarSQL()
    {
        Login();
        object output;
        string error;
        Assert.Equal(1, server.EjecutarSQL(new object[] { "select 1" }, out output, out error));
        Assert.Equal(new object[] { "select 1", "ana", "" }, output);
        Assert.Equal("", error);
    }

    [Fact]
    public void AS_ApplyUpdatesThenAS_GetRecords()
    {
        Login();
        // The host returns null here, which reaches the caller as DBNull.Value.
        Assert.Same(DBNull.Value, ApplyUpdates());
        object parameters = new object[] { "p" };
        Assert.Equal(packet, GetRecords("select", ref parameters));
    }

    /// <summary>Holds up the stand-in's answer to each call, as it prints the call.</summary>
    private class SlowConsole : StringWriter
    {
        /// <summary>
        /// The host prints each call before answering it, so every answer is held back 2 s, past
        /// the 1 s OperationTimeout set below.
        /// </summary>
        public override void WriteLine(string value) { Thread.Sleep(2000); }
    }

    [Fact]
    public void TimedOutUpdatesAreReportedAndNotSentAgain()
    {
        Login();
        ((IContextChannel)Channel()).OperationTimeout = TimeSpan.FromSeconds(1);
        object output;
        string error;
        TextWriter console = Console.Out;
        Console.SetOut(new SlowConsole());
        try
        {
            // For AS_ApplyUpdates the type name is followed directly by the inactivity text.
            Assert.Equal("System.TimeoutException" + Inactivity, Assert.Throws<COMException>(() => ApplyUpdates()).Message);
            ((IContextChannel)Channel()).OperationTimeout = TimeSpan.FromSeconds(1);
            // The timeout is set again just above because the failed call left a new channel in
            // the field, and that channel has the default timeout. This message puts two spaces
            // before the inactivity text.
            Assert.Equal("System.TimeoutException  " + Inactivity, Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "update t" }, out output, out error)).Message);
        }
        finally { Console.SetOut(console); }
        // Each timeout logged in again on a new channel.
        Assert.Equal(1, server.EjecutarSQL(new object[] { "select 1" }, out output, out error));
    }

    [Fact]
    public void AS_GetProviderNames()
    {
        Login();
        ApplyUpdates();
        // Contains, not Equal: the static table also holds the providers of other tests.
        Assert.Contains(provider, (object[])server.AS_GetProviderNames());
    }

    [Fact]
    public void AS_ExecuteThenAS_GetParams()
    {
        Login();
        ApplyUpdates();
        object parameters = new object[] { "p", 5 };
        object owner = null;
        server.AS_Execute(provider, "update", ref parameters, ref owner);
        // AS_Execute stores the Params under the provider, and AS_GetParams hands them back
        // unchanged.
        Assert.Equal(new object[] { "p", 5 }, server.AS_GetParams(provider, ref owner));
    }

    [Fact]
    public void AS_DataRequest()
    {
        Login();
        ApplyUpdates();
        Assert.Equal(new object[] { "d", 1 }, server.AS_DataRequest(provider, new object[] { "d", 1 }));
    }

    [Fact]
    public void AS_RowRequest()
    {
        Login();
        ApplyUpdates();
        object owner = null;
        Assert.Equal(packet, server.AS_RowRequest(provider, packet, 1, ref owner));
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        Login();
        server.Dispose();
        // The field still holds the channel after Dispose; Dispose has closed it rather than
        // dropping it.
        Assert.Equal(CommunicationState.Closed, Channel().State);
    }

    [Fact]
    public void ServerFaultsReachTheCallerWithTheServerMessage()
    {
        object output;
        // Before login the host throws a FaultException, and its text reaches the caller inside a
        // COMException.
        Assert.Contains("the session has not logged in", Assert.Throws<COMException>(() => server.Generic(new object[] { "q" }, out output)).Message);
        Login();
        object owner = null;
        // Unlike a timeout, a server fault gives exactly the fault text, with no exception type in
        // front of it.
        Assert.Equal("Provider missing is not held", Assert.Throws<COMException>(() => server.AS_GetParams("missing", ref owner)).Message);
    }

    [Fact]
    public void FailedLoginsReturnZeroWithTheErrorText()
    {
        object output;
        string error;
        Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "wrong" }, out output, out error));
        Assert.Equal("User ana was refused", error);
        host.Abort();
        // With the host gone, ProgramLogin returns 0 instead of throwing. Output becomes the
        // integer 0 and the error text is not empty.
        Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secret" }, out output, out error));
        Assert.Equal(0, output);
        Assert.NotEmpty(error);
    }

    [Fact]
    public void LostConnectionLogsInAgainWhereTheCallAllowsIt()
    {
        Login();
        ApplyUpdates();
        Restart("ana=secret");
        object parameters = DBNull.Value;
        // The new host's session has no user, so the host would reject AS_GetRecords. Success
        // therefore means KNmNcmov logged in again and retried.
        Assert.Equal(packet, GetRecords("select", ref parameters));
        object output;
        // Generic and BuscarFechaServidor do not reconnect: the exception type and the inactivity text.
        Restart("ana=secret");
        Assert.Matches(@"^System\.[\w.]+Exception" + Inactivity + "$", Assert.Throws<COMException>(() => server.Generic(new object[] { "q" }, out output)).Message);
        // A fresh Set_Appserver comes before logging in again after the failed Generic.
        server.Set_Appserver("localhost", port.ToString());
        Login();
        Restart("ana=secret");
        Assert.Matches(@"^System\.[\w.]+Exception  " + Inactivity + "$", Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);
    }

    [Fact]
    public void RefusedLoginAgainEndsTheReconnect()
    {
        Login();
        ApplyUpdates();
        Restart();
        object parameters = DBNull.Value;
        // Restart() left no users, so the automatic login is refused and its error text becomes
        // the COMException message.
        Assert.Equal("User ana was refused", Assert.Throws<COMException>(() => GetRecords("select", ref parameters)).Message);
    }

    [Fact]
    public void InputsAreConvertedForTheContract()
    {
        Login();
        ApplyUpdates();
        object parameters = DBNull.Value;
        GetRecords(null, ref parameters);
        // No AS_Execute stored Params for this provider, so the host returns what it received.
        // DBNull.Value was sent as { "" }, and a null CommandText is accepted.
        Assert.Equal(new object[] { "" }, parameters);
        parameters = "v";
        GetRecords(null, ref parameters);
        Assert.Equal(new object[] { "v" }, parameters);
        object output;
        // DBNull.Value input becomes { "" }: one item, then user ana and an empty company.
        Assert.Equal(1, server.Generic(DBNull.Value, out output));
        Assert.Equal(new object[] { "", "ana", "" }, output);
        Assert.Equal(new object[] { "" }, server.AS_DataRequest(provider, DBNull.Value));
    }

    [Fact]
    public void AS_GetRecordsHandsBackTheServerParams()
    {
        Login();
        ApplyUpdates();
        object kept = new object[] { "k", 1 }, owner = null;
        server.AS_Execute(provider, "update", ref kept, ref owner);
        object parameters = new object[] { "other" };
        GetRecords("select", ref parameters);
        // The host replaces the caller's Params with those stored by AS_Execute, so { "other" }
        // comes back as { "k", 1 }.
        Assert.Equal(new object[] { "k", 1 }, parameters);
    }

    [Fact]
    public void DisposeWithoutAChannelOrOfAFaultedOne()
    {
        // A client that never had Set_Appserver or any call must dispose without throwing.
        new KNmNcmov().Dispose();
        Login();
        // Mono's client channel stays Opened after a lost connection, so its runtime channel is
        // faulted directly; Close would then throw.
        RealProxy proxy = RemotingServices.GetRealProxy(Channel());
        object runtime = proxy.GetType().GetField("channel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
        typeof(CommunicationObject).GetMethod("Fault", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(runtime, null);
        Assert.Equal(CommunicationState.Faulted, Channel().State);
        server.Dispose();
        // Dispose of a faulted channel must not throw and must leave it Closed.
        Assert.Equal(CommunicationState.Closed, Channel().State);
    }
}
