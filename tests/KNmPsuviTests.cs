using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace KNmPsuviBD.Tests
{
    public class KNmPsuviTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// The text the tests expect after the exception type when a session is lost or a call
        /// times out.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly ServerFixture server;
        /// <summary>
        /// These are out and ref targets shared by the calls. xUnit builds a new instance for each
        /// fact, so they carry nothing between facts.
        /// </summary>
        object ownerData;
        object dataOut;
        string error;
        int count;

        public KNmPsuviTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Makes the class as the host does: create, Set_Appserver, ProgramLogin.
        /// </summary>
        KNmPsuvi Connect()
        {
            KNmPsuvi knm = new KNmPsuvi();
            knm.Set_Appserver("localhost", server.Port);
            Assert.Equal(0, knm.ProgramLogin(new object[] { ServerFixture.User, server.Password }, out dataOut, out error));
            return knm;
        }

        object[] Apply(KNmPsuvi knm, string provider, params object[][] rows)
        {
            object[] delta = Array.ConvertAll(rows, row => (object)row);
            Assert.Equal(DBNull.Value, knm.AS_ApplyUpdates(provider, delta, 0, out count, ref ownerData));
            return delta;
        }

        [Fact]
        public void Set_Appserver_without_a_server_makes_ProgramLogin_return_0_with_the_failure()
        {
            KNmPsuvi knm = new KNmPsuvi();
            knm.Set_Appserver("localhost", "1");

            // Port 1 has no listener, yet the result is 0. The failure shows only as dataOut 0 and
            // as error text naming the endpoint address.
            Assert.Equal(0, knm.ProgramLogin(new object[] { "u", "p" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.Contains("net.tcp://localhost:1/IKNmPsuviWCF", error);
        }

        [Fact]
        public void ProgramLogin_returns_0_for_the_right_password_and_1_with_the_server_text()
        {
            using KNmPsuvi knm = Connect();
            Assert.Equal(new object[] { ServerFixture.User }, dataOut);
            Assert.Equal("", error);

            Assert.Equal(1, knm.ProgramLogin(new object[] { ServerFixture.User, "mala" }, out dataOut, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
        }

        [Fact]
        public void AS_ApplyUpdates_stores_the_rows_and_returns_DBNull_for_a_null_result()
        {
            using KNmPsuvi knm = Connect();
            object[] rows = Apply(knm, "CARGOS", new object[] { 1, "Jefe" }, new object[] { 2, "Analista" });

            Assert.Equal(0, count);
            object parameters = DBNull.Value;
            Assert.Equal(rows, knm.AS_GetRecords("CARGOS", -1, out count, 0, null, ref parameters, ref ownerData));
        }

        [Fact]
        public void AS_GetRecords_returns_Count_rows_sends_DBNull_Params_as_empty_text_and_hands_back_empty_text()
        {
            using KNmPsuvi knm = Connect();
            object[] rows = Apply(knm, "EMPLEADOS", new object[] { 1, "Ana" }, new object[] { 2, "Luis" });
            object parameters = DBNull.Value;

            // Count 1 takes only the first row.
            Assert.Equal(new[] { rows[0] }, knm.AS_GetRecords("EMPLEADOS", 1, out count, 0, null, ref parameters, ref ownerData));
            Assert.Equal(1, count);
            Assert.Equal("", parameters);
            Assert.Equal(new object[] { "" }, knm.AS_GetParams("EMPLEADOS", ref ownerData));
        }

        [Fact]
        public void AS_GetProviderNames_lists_the_providers()
        {
            using KNmPsuvi knm = Connect();
            Apply(knm, "SEDES", new object[] { "BOG" });

            Assert.Contains("SEDES", ((string)knm.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_Execute_sends_the_Params_that_AS_GetParams_returns()
        {
            using KNmPsuvi knm = Connect();
            Apply(knm, "NOMINA", new object[] { 1 });
            object parameters = new object[] { "2026", 12 };

            knm.AS_Execute("NOMINA", "LIQUIDAR", ref parameters, ref ownerData);

            Assert.Equal(parameters, knm.AS_GetParams("NOMINA", ref ownerData));
        }

        [Fact]
        public void AS_DataRequest_sends_the_array_or_DBNull_as_empty_text_and_casts_before_its_try()
        {
            using KNmPsuvi knm = Connect();

            Assert.Equal(new object[] { "a", 1 }, knm.AS_DataRequest("P", new object[] { "a", 1 }));
            Assert.Equal(new object[] { "" }, knm.AS_DataRequest("P", DBNull.Value));
            // A non-array gives InvalidCastException rather than COMException, since the cast
            // comes before the try that converts failures.
            Assert.Throws<InvalidCastException>(() => knm.AS_DataRequest("P", "no es arreglo"));
        }

        [Fact]
        public void AS_RowRequest_returns_the_rows_with_the_same_key()
        {
            using KNmPsuvi knm = Connect();
            object[] rows = Apply(knm, "CONTRATOS", new object[] { 7, "fijo" }, new object[] { 8, "obra" });

            Assert.Equal(new[] { rows[1] }, knm.AS_RowRequest("CONTRATOS", new object[] { 8 }, 0, ref ownerData));
        }

        [Fact]
        public void Generic_sends_the_array_or_DBNull_as_empty_text()
        {
            using KNmPsuvi knm = Connect();

            Assert.Equal(2, knm.Generic(new object[] { "x", 3 }, out dataOut));
            Assert.Equal(new object[] { "x", 3 }, dataOut);
            Assert.Equal(1, knm.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_returns_the_server_date()
        {
            using KNmPsuvi knm = Connect();
            Assert.InRange(knm.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_and_AsignaEmpresa_reach_the_server()
        {
            using KNmPsuvi knm = Connect();

            knm.ActualizarSalidas("NM0101");
            knm.AsignaEmpresa(new object[] { "EMP7" });

            Assert.True(server.Printed("ActualizarSalidas NM0101"));
            Assert.True(server.Printed("AsignaEmpresa {EMP7}"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_returns_a_path_per_program()
        {
            using KNmPsuvi knm = Connect();
            knm.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "-e", "A", ServerFixture.User, out dataOut);

            object[] paths = (object[])dataOut;
            Assert.Equal(2, paths.Length);
            Assert.Contains("NM02", (string)paths[1]);
        }

        [Fact]
        public void GenerarRMT_returns_the_server_result()
        {
            using KNmPsuvi knm = Connect();
            Assert.Equal(3, knm.GenerarRMT(new object[] { "2026", "12", "RMT" }));
        }

        [Fact]
        public void EjecutarSQL_returns_the_server_result()
        {
            object[] sql = { "SELECT 1", 5 };

            using KNmPsuvi knm = Connect();
            Assert.Equal(0, knm.EjecutarSQL(sql, out dataOut, out error));
            Assert.Equal(sql, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void Dispose_closes_the_channel()
        {
            KNmPsuvi knm = Connect();
            knm.Dispose();

            COMException e = Assert.Throws<COMException>(() => knm.GenerarRMT(new object[] { 1 }));
            // After Dispose, the message starts with the exception type followed by two spaces.
            Assert.StartsWith("System.ObjectDisposedException  ", e.Message);
        }

        [Fact]
        public void A_server_fault_becomes_a_COMException_with_its_text()
        {
            using KNmPsuvi knm = Connect();
            object parameters = DBNull.Value;

            COMException e = Assert.Throws<COMException>(() => knm.AS_GetRecords("X", -1, out count, 0, "", ref parameters, ref ownerData));
            Assert.Equal("Proveedor desconocido: X", e.Message);
        }

        [Fact]
        public void After_a_restart_some_calls_reconnect_and_log_in_again_and_the_others_report_inactivity()
        {
            using KNmPsuvi knm = Connect();
            using KNmPsuvi sql = Connect();
            server.Restart(server.Password);

            COMException e = Assert.Throws<COMException>(() => knm.Generic(new object[] { 1 }, out dataOut));
            // These two calls don't reconnect. Generic puts the inactivity text directly after the
            // exception type, while BuscarFechaServidor puts two spaces between them.
            Assert.Matches(@"^System\.ServiceModel\.\w+Exception" + Inactividad + "$", e.Message);
            e = Assert.Throws<COMException>(() => knm.BuscarFechaServidor());
            Assert.Matches(@"^System\.ServiceModel\.\w+Exception  " + Inactividad + "$", e.Message);

            using KNmPsuvi other = Connect();
            // The restarted process has empty tables, so REINICIO is written through a new object.
            // Reading it through knm proves that AS_GetRecords reconnected and logged in again,
            // and sql shows EjecutarSQL does the same on its first call.
            object[] rows = Apply(other, "REINICIO", new object[] { 1, "Ana" });
            object parameters = DBNull.Value;
            Assert.Equal(rows, knm.AS_GetRecords("REINICIO", -1, out count, 0, "", ref parameters, ref ownerData));
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
        }

        [Fact]
        public void A_timeout_of_AS_ApplyUpdates_or_EjecutarSQL_reports_inactivity_and_does_not_send_them_again()
        {
            using KNmPsuvi knm = Connect();
            using KNmPsuvi sql = Connect();
            server.Signal("STOP");

            // Both calls run on other threads so they wait together. Had either been sent again
            // after its timeout, the retry would be answered after CONT and Assert.Throws would
            // fail.
            Task<COMException> apply = Task.Run(() => Assert.Throws<COMException>(() => Apply(knm, "LENTO", new object[] { 1 })));
            Task<COMException> run = Task.Run(() => Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "UPDATE LENTO" }, out dataOut, out error)));
            // The channel waits a minute for an answer; the server then answers the retry, if any.
            Thread.Sleep(65000);
            server.Signal("CONT");

            // AS_ApplyUpdates joins the type and the text with nothing between them, while
            // EjecutarSQL uses two spaces.
            Assert.Equal("System.TimeoutException" + Inactividad, apply.Result.Message);
            Assert.Equal("System.TimeoutException  " + Inactividad, run.Result.Message);
            // The stand-in may still be answering the dropped sessions, so the next test gets a new one.
            server.Restart(server.Password);
        }

        [Fact]
        public void After_a_restart_with_another_password_the_new_login_is_refused()
        {
            using KNmPsuvi knm = Connect();
            server.Restart("clave2");
            object parameters = DBNull.Value;

            // knm logs in again with the password it was given, which the new process refuses. The
            // refusal text becomes the COMException message.
            COMException e = Assert.Throws<COMException>(() => knm.AS_GetRecords("X", -1, out count, 0, "", ref parameters, ref ownerData));
            Assert.Equal("Usuario o clave incorrectos", e.Message);
        }
    }
}
