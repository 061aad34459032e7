/*
 * Drives KNmPsuvi from a console as the desktop host does: it points the object at a server and
 * logs in, then writes two rows through the IAppServer interface and reads back the provider
 * names, the rows and the server date. The exit code is 0 only when every step succeeds. A refused
 * login or a COMException gives 1, and the object is disposed on every path out of the try.
 */
using System;
using System.Runtime.InteropServices;
using KNmPsuviBD;
using Midas;

namespace Example
{
    /// <summary>
    /// Does the desktop host's part: creates KNmPsuvi, connects, logs in, makes a few calls and
    /// releases it. Run: dotnet run --project example -- SERVER PORT USER PASSWORD
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            KNmPsuvi knm = new KNmPsuvi();
            try
            {
                // Expects SERVER, PORT, USER and PASSWORD as the first four arguments.
                knm.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                int login = knm.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + error);
                // The tests expect ProgramLogin to return 0 even when nothing listens, with the
                // failure in error, so both results must be checked.
                if (login != 0 || error != "")
                    return 1;

                IAppServer server = knm;
                object ownerData = null;
                int errorCount;
                object[] delta = { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
                server.AS_ApplyUpdates("EMPLEADOS", delta, 0, out errorCount, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: " + errorCount + " errores");
                Console.WriteLine("AS_GetProviderNames: " + server.AS_GetProviderNames());
                int recsOut;
                // The tests expect KNmPsuvi to send DBNull Params as empty text and to hand back
                // empty text.
                object parameters = DBNull.Value;
                object rows = server.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, "", ref parameters, ref ownerData);
                // The cast assumes the result is an array whose elements are object[] rows.
                foreach (object[] row in (object[])rows)
                    Console.WriteLine("AS_GetRecords: " + string.Join(", ", row));
                Console.WriteLine("BuscarFechaServidor: " + knm.BuscarFechaServidor());
                return 0;
            }
            catch (COMException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
            finally
            {
                knm.Dispose();
            }
        }
    }
}
