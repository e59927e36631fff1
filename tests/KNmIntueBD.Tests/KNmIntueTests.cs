/*
 * Runs xUnit tests of KNmIntue against the stub app server, which is started as a separate mono
 * process on a free loopback port. ServidorFixture is shared by every test in KNmIntueTests, and
 * Conectar logs each test in as ADMIN and records the session so that the class Dispose closes it
 * afterwards. Some tests kill and restart the server through the fixture, and because the server
 * rebuilds its database at each start, such a restart also drops earlier changes. Lento installs a
 * slow trigger and shortens the client channel's timeout by reflection, so that a call times out
 * while the server is still working, and those tests expect a COMException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmIntueBD;
using Xunit;

namespace KNmIntueBD.Tests
{
    //El sustituto del servidor de aplicaciones, en un puerto libre y en su propio proceso, como el servidor real:
    public class ServidorFixture : IDisposable
    {
        /// <summary>
        /// The port is chosen once in the constructor and reused by every call to Iniciar, so a
        /// restarted server listens where existing KNmIntue sessions already point.
        /// </summary>
        public int Puerto;
        private Process g_Servidor;

        public ServidorFixture()
        {
            // Binding to port 0 lets the operating system pick a free port. The listener is
            // stopped at once so that the server process can bind that port.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            // KNmIntueServer.exe is resolved relative to the test's base directory. Standard
            // output is redirected so that the next line can wait on it.
            g_Servidor = Process.Start(new ProcessStartInfo("mono", "KNmIntueServer.exe " + Puerto)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
            // Blocks until the server prints its endpoint address, which it does only after
            // host.Open, so no test connects before the endpoint is listening.
            g_Servidor.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // WaitForExit makes sure the old process is gone before Iniciar starts a new one on
            // the same port.
            g_Servidor.Kill();
            g_Servidor.WaitForExit();
        }
    }

    /// <summary>
    /// IClassFixture shares one server across all tests of the class, while xUnit builds a new
    /// KNmIntueTests for each test, so g_Conexiones holds only the current test's sessions.
    /// </summary>
    public class KNmIntueTests : IClassFixture<ServidorFixture>, IDisposable
    {
        private readonly ServidorFixture g_Servidor;
        private readonly List<KNmIntue> g_Conexiones = new List<KNmIntue>();

        public KNmIntueTests(ServidorFixture pServidor)
        {
            g_Servidor = pServidor;
        }

        //Como el cliente Delphi, cierra sus sesiones (el servidor WCF de Mono atiende a lo sumo 10 abiertas):
        public void Dispose()
        {
            g_Conexiones.ForEach(nomina => nomina.Dispose());
        }

        //Como el cliente Delphi: crea KNmIntue, apunta al servidor y entra con el par válido.
        //La pausa: el WCF de Mono pierde la conexión que llega justo cuando vuelve a esperar otra (~100 ms tras la anterior).
        private KNmIntue Conectar()
        {
            Thread.Sleep(300);
            var nomina = new KNmIntue();
            // The session is added to the list before login, so it is still closed if a login
            // assert below fails.
            g_Conexiones.Add(nomina);
            nomina.Set_Appserver("localhost:" + g_Servidor.Puerto, "KNmIntueWCF");
            object usuario;
            string pStError;
            // The test expects the ADMIN/kactus pair and this user name to be in the seed data the
            // server loads at start.
            Assert.Equal(0, nomina.ProgramLogin(new object[] { "ADMIN", "kactus" }, out usuario, out pStError));
            Assert.Equal(new object[] { "ADMIN", "Administrador de nómina" }, (object[])usuario);
            return nomina;
        }

        private static object[] Sql(KNmIntue pNomina, string pStSql)
        {
            object datos;
            string pStError;
            // EjecutarSQL flattens all rows into one array, so two rows of one column give two
            // elements and a multi-column query gives its values row after row.
            Assert.Equal(0, pNomina.EjecutarSQL(new object[] { pStSql }, out datos, out pStError));
            return (object[])datos;
        }

        //Una llamada que el servidor termina cuando el cliente ya dejó de esperarla:
        //poner 'lento' en NOM_EMPR tarda unos segundos y el canal de KNmIntue espera solo uno.
        private static void Lento(KNmIntue pNomina)
        {
            // The view counts a recursive sequence up to 5,000,000, and the trigger runs that view
            // whenever NOM_EMPR becomes 'lento'. IF NOT EXISTS lets several tests call Lento on
            // the same database.
            Sql(pNomina, "CREATE VIEW IF NOT EXISTS LENTA AS WITH RECURSIVE c(n) AS (SELECT 1 UNION ALL SELECT n + 1 FROM c WHERE n < 5000000) SELECT count(*) AS n FROM c;"
                + " CREATE TRIGGER IF NOT EXISTS LENTO AFTER UPDATE ON EMPRESAS WHEN NEW.NOM_EMPR = 'lento' BEGIN SELECT n FROM LENTA; END");
            // Reads KNmIntue's private field "com" by reflection and treats it as a WCF channel.
            // If that field is renamed, GetField returns null and this line throws.
            var canal = (IContextChannel)typeof(KNmIntue).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pNomina);
            // The one-second timeout is set on this session's channel only, so other sessions keep
            // their own timeout.
            canal.OperationTimeout = TimeSpan.FromSeconds(1);
        }

        private static DataTable Tabla(object pPaquete)
        {
            var datos = new DataSet();
            // Only the first table is returned, and each AS_GetRecords package read here holds a
            // single table.
            datos.ReadXml(new MemoryStream((byte[])pPaquete));
            return datos.Tables[0];
        }

        private static DataTable Registros(Midas.IAppServer pMidas, string pStTabla, int pCount, out int pRecsOut)
        {
            // Params and OwnerData are passed in the same form the example host uses.
            object pParams = DBNull.Value, pOwnerData = null;
            return Tabla(pMidas.AS_GetRecords(pStTabla, pCount, out pRecsOut, 0, "", ref pParams, ref pOwnerData));
        }

        [Fact]
        public void ProgramLogin_ClaveMalaSeRechaza()
        {
            object usuario;
            string pStError;
            var nomina = Conectar();
            Assert.Equal(1, nomina.ProgramLogin(new object[] { "ADMIN", "otra" }, out usuario, out pStError));
            Assert.Equal("Usuario o clave no válidos", pStError);

            //Caído el servidor, la entrada falla con el error de la comunicación:
            g_Servidor.Dispose();
            // The server is down at this point, so this login reaches a dead endpoint. The test
            // expects the failure as return value 1 with a message, not as an exception.
            int sinServidor = nomina.ProgramLogin(new object[] { "ADMIN", "kactus" }, out usuario, out pStError);
            // The server is restarted before the asserts, so a failing assert cannot leave the
            // shared server down for later tests.
            g_Servidor.Iniciar();
            Assert.Equal(1, sinServidor);
            Assert.NotEqual("", pStError);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            // The server runs on the same machine and returns DateTime.Now, so the one-minute
            // margin only covers call delay.
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasYElErrorDeLaBase()
        {
            var nomina = Conectar();
            // The expected values require PROGRAMAS to hold exactly these two codes.
            Assert.Equal(new object[] { "NMLIQUI", "NMREPOR" }, Sql(nomina, "SELECT COD_PROG FROM PROGRAMAS ORDER BY COD_PROG"));

            object datos;
            string pStError;
            Assert.Equal(1, nomina.EjecutarSQL(new object[] { "SELECT * FROM NO_EXISTE" }, out datos, out pStError));
            Assert.Contains("NO_EXISTE", pStError);

            //Agotado el tiempo, la sentencia que el servidor ya ejecuta no se envía otra vez:
            Lento(nomina);
            // The UPDATE fires the slow trigger, so the server takes longer than the one-second
            // timeout and the client raises a COMException.
            Assert.Throws<COMException>(() => nomina.EjecutarSQL(new object[] { "UPDATE EMPRESAS SET NOM_EMPR = 'lento' WHERE COD_EMPR = 2" }, out datos, out pStError));
        }

        [Fact]
        public void GenerarRMT_GuardaLaEmpresaAsignadaYLosDatos()
        {
            var nomina = Conectar();
            nomina.AsignaEmpresa(new object[] { 2 });
            // The inserted row takes the user stored at login and the company from AsignaEmpresa,
            // and the data is joined with '|'. So { "NOMINA", 2026 } becomes "NOMINA|2026", and
            // company 2 comes back from SQLite as 2L.
            int id = nomina.GenerarRMT(new object[] { "NOMINA", 2026 });

            Assert.Equal(new object[] { "ADMIN", 2L, "NOMINA|2026" }, Sql(nomina, "SELECT COD_USUA, COD_EMPR, DATOS FROM RMT WHERE ID = " + id));
        }

        [Fact]
        public void Generic_DevuelveElNumeroDeFilasYLaPrimera()
        {
            object datos;
            // pDataIN[0] is the SQL and the later elements fill @1, @2 and so on. Here "NMLIQUI"
            // becomes @1, which leaves one row.
            int filas = Conectar().Generic(new object[] { "SELECT COD_PROG, PATH_PROG FROM PROGRAMAS WHERE COD_PROG <> @1 ORDER BY COD_PROG", "NMLIQUI" }, out datos);

            Assert.Equal(1, filas);
            Assert.Equal(new object[] { "NMREPOR", @"C:\Kactus\Nomina\KNmRepor.exe" }, (object[])datos);
        }

        [Fact]
        public void ActualizarSalidas_SumaUnaSalidaYUnProgramaDesconocidoFalla()
        {
            var nomina = Conectar();
            string sql = "SELECT NUM_SALI FROM PROGRAMAS WHERE COD_PROG = 'NMREPOR'";
            // SQLite returns NUM_SALI as a long, hence the casts.
            long antes = (long)Sql(nomina, sql)[0];
            nomina.ActualizarSalidas("NMREPOR");
            Assert.Equal(antes + 1, (long)Sql(nomina, sql)[0]);

            // The server's FaultException reaches the caller as a COMException whose message
            // contains the fault text.
            var error = Assert.Throws<COMException>(() => nomina.ActualizarSalidas("NO_EXISTE"));
            Assert.Contains("Programa no existe: NO_EXISTE", error.Message);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveLasRutasEnOrden()
        {
            object datos;
            // The paths keep the order of the codes, and an unknown code gives null in its slot
            // instead of an error.
            Conectar().BuscarPathProgramaArreglo(new object[] { "NMREPOR", "NO_EXISTE", "NMLIQUI" }, "", "", "ADMIN", out datos);

            Assert.Equal(new object[] { @"C:\Kactus\Nomina\KNmRepor.exe", null, @"C:\Kactus\Nomina\KNmLiqui.exe" }, (object[])datos);
        }

        [Fact]
        public void AS_GetRecords_RespetaCountYDevuelveRecsOut()
        {
            Midas.IAppServer midas = Conectar();
            int filas;
            // Count 1 returns one row with RecsOut 1, and Count -1 returns both rows with RecsOut
            // 2.
            Assert.Equal(1, Registros(midas, "PROGRAMAS", 1, out filas).Rows.Count);
            Assert.Equal(1, filas);
            Assert.Equal(2, Registros(midas, "PROGRAMAS", -1, out filas).Rows.Count);
            Assert.Equal(2, filas);
        }

        [Fact]
        public void AS_ApplyUpdates_AplicaUnaFilaCambiadaYUnaNueva()
        {
            Midas.IAppServer midas = Conectar();
            int filas, errores;
            var empresas = Registros(midas, "EMPRESAS", -1, out filas);
            empresas.Rows[0]["NOM_EMPR"] = "Empresa cambiada";
            // The new key is derived from the current row count, so with two companies it would be
            // 102.
            empresas.Rows.Add(100 + filas, "Empresa nueva");
            var delta = new MemoryStream();
            // GetChanges keeps only the modified and added rows, and DiffGram writes their
            // original and current values for the server to merge.
            empresas.DataSet.GetChanges().WriteXml(delta, XmlWriteMode.DiffGram);

            object pOwnerData = null;
            Assert.Equal(DBNull.Value, midas.AS_ApplyUpdates("EMPRESAS", delta.ToArray(), -1, out errores, ref pOwnerData));
            Assert.Equal(0, errores);

            var despues = Registros(midas, "EMPRESAS", -1, out filas);
            Assert.Equal("Empresa cambiada", despues.Rows[0]["NOM_EMPR"]);
            Assert.Equal("Empresa nueva", despues.Rows[filas - 1]["NOM_EMPR"]);

            //Agotado el tiempo, el delta que el servidor ya aplica no se envía otra vez:
            Lento((KNmIntue)midas);
            despues.Rows[0]["NOM_EMPR"] = "lento";
            delta = new MemoryStream();
            despues.DataSet.GetChanges().WriteXml(delta, XmlWriteMode.DiffGram);
            // Only Rows[0] has changed, so the delta holds a single modified row, and applying it
            // fires the slow trigger.
            Assert.Throws<COMException>(() => midas.AS_ApplyUpdates("EMPRESAS", delta.ToArray(), -1, out errores, ref pOwnerData));
        }

        [Fact]
        public void AS_Execute_DevuelveLasFilasCambiadasEnParams()
        {
            Midas.IAppServer midas = Conectar();
            object pParams = null, pOwnerData = null;
            // Setting a column to itself changes no value, but SQLite still counts both matched
            // rows, so Params becomes 2.
            midas.AS_Execute("PROGRAMAS", "UPDATE PROGRAMAS SET NUM_SALI = NUM_SALI", ref pParams, ref pOwnerData);

            Assert.Equal(2, pParams);
        }

        [Fact]
        public void AS_ProviderNamesParamsRowRequestYDataRequest()
        {
            Midas.IAppServer midas = Conectar();
            object pOwnerData = null;

            // The expected names are all four tables in alphabetical order.
            Assert.Equal("EMPRESAS,PROGRAMAS,RMT,USUARIOS", midas.AS_GetProviderNames());
            // AS_GetParams returns only the column names. AS_RowRequest matches Row against the
            // first column, COD_PROG.
            Assert.Equal("COD_PROG,PATH_PROG,NUM_SALI", midas.AS_GetParams("PROGRAMAS", ref pOwnerData));
            var fila = Tabla(midas.AS_RowRequest("PROGRAMAS", "NMREPOR", 0, ref pOwnerData));
            Assert.Equal(@"C:\Kactus\Nomina\KNmRepor.exe", fila.Rows[0]["PATH_PROG"]);
            // AS_DataRequest returns the first value of the first row, with "ADMIN" filling @1.
            Assert.Equal("Administrador de nómina", midas.AS_DataRequest("USUARIOS", new object[] { "SELECT NOM_USUA FROM USUARIOS WHERE COD_USUA = @1", "ADMIN" }));
        }

        [Fact]
        public void InicializaServer_ReconectaYEntraDeNuevoTrasCaerElServidor()
        {
            var nomina = Conectar();
            g_Servidor.Dispose();
            g_Servidor.Iniciar();

            int filas;
            // The session opened before the restart is used again, so the test expects KNmIntue to
            // reconnect and log in again on its own.
            Assert.Equal(2, Registros(nomina, "PROGRAMAS", -1, out filas).Rows.Count);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            var nomina = Conectar();
            // The class Dispose disposes this object a second time when the test ends.
            nomina.Dispose();

            // Any call after Dispose is expected to fail with a COMException.
            Assert.Throws<COMException>(() => nomina.BuscarFechaServidor());
        }
    }
}
