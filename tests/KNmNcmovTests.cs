using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KNmNcmovBD;
using Xunit;

public class KNmNcmovTests : IDisposable
{
    private readonly int port;
    private ServiceHost host;
    private readonly KNmNcmov server = new KNmNcmov();

    public KNmNcmovTests()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = AppServer.KNmNcmovWCF.Start(port, "ana=secret");
        server.Set_Appserver("localhost", port.ToString());
    }

    public void Dispose()
    {
        server.Dispose();
        host.Abort();
    }

    private object[] Login()
    {
        object output;
        string error;
        Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "secret" }, out output, out error));
        return (object[])output;
    }

    [Fact]
    public void ProgramLoginAcceptsAGivenUser()
    {
        Assert.Equal(new object[] { "ana" }, Login());
    }
}
