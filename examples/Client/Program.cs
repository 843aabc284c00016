// Does a COM host's part: creates KNmNcmov and calls it as the desktop client would.
// Usage: Client.exe host port user password
using System;
using KNmNcmovBD;

class Program
{
    static void Main(string[] args)
    {
        KNmNcmov server = new KNmNcmov();
        server.Set_Appserver(args[0], args[1]);
        object output;
        string error;
        int code = server.ProgramLogin(new object[] { args[2], args[3] }, out output, out error);
        Console.WriteLine("ProgramLogin: " + code + " " + string.Join(",", output as object[] ?? new[] { output }) + " " + error);
        if (code == 1)
        {
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            Console.WriteLine("AS_GetProviderNames: [" + string.Join(",", (object[])server.AS_GetProviderNames()) + "]");
        }
        server.Dispose();
    }
}
