using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmPssecBD.Tests
{
    //Un test por trabajo de ../shared/JOBS.md, a traves de KNmPssec como lo llama un cliente COM
    public class KNmPssecTests : IClassFixture<Servidor>
    {
        readonly Servidor g_servidor;
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so g_ownerData starts null and
        /// g_cantidad starts 0 in every test. They are fields only so they can be passed by ref and
        /// out.
        /// </summary>
        object g_ownerData;
        int g_cantidad;

        public KNmPssecTests(Servidor p_servidor)
        {
            g_servidor = p_servidor;
        }

        [Fact]
        public void ProgramLogin_devuelve_0_y_los_datos_del_servidor()
        {
            using KNmPssec knm = g_servidor.Cliente();
            object salida;
            string error;
            Assert.Equal(0, knm.ProgramLogin(new object[] { "ADMIN", 7 }, out salida, out error));
            Assert.Equal(new object[] { "ADMIN", 7 }, salida);
        }

        [Fact]
        public void ProgramLogin_rechazado_devuelve_1_y_el_error_del_servidor()
        {
            using KNmPssec knm = g_servidor.Cliente();
            object salida;
            string error;
            Assert.Equal(1, knm.ProgramLogin(new object[] { "" }, out salida, out error));
            Assert.Equal("Usuario requerido", error);
        }

        [Fact]
        public void AS_ApplyUpdates_devuelve_ErrorCount_y_DBNull()
        {
            using KNmPssec knm = g_servidor.Logueado();
            object resultado = knm.AS_ApplyUpdates("APLICAR", new object[] { new object[] { 1, "a" } }, 0, out g_cantidad, ref g_ownerData);
            Assert.Equal(DBNull.Value, resultado);
            Assert.Equal(0, g_cantidad);
            Assert.True(g_servidor.Recibio("AS_ApplyUpdates(\"APLICAR\", [[1, \"a\"]], 0, null)"));
        }

        [Fact]
        public void AS_GetRecords_devuelve_los_registros_y_convierte_CommandText_y_Params()
        {
            using KNmPssec knm = g_servidor.Logueado();
            knm.AS_ApplyUpdates("LEER", new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } }, 0, out g_cantidad, ref g_ownerData);
            object parametros = DBNull.Value;
            object registros = knm.AS_GetRecords("LEER", 1, out g_cantidad, 0, null, ref parametros, ref g_ownerData);
            Assert.Equal(new object[] { new object[] { 1, "a" } }, registros);
            Assert.Equal(1, g_cantidad);
            Assert.Equal("", parametros);
            Assert.True(g_servidor.Recibio("AS_GetRecords(\"LEER\", 1, 0, \"\", [\"\"], null)"));
        }

        [Fact]
        public void AS_GetRecords_de_un_proveedor_que_no_existe_da_COMException_con_el_fault()
        {
            using KNmPssec knm = g_servidor.Logueado();
            object parametros = new object[0];
            COMException ex = Assert.Throws<COMException>(() => knm.AS_GetRecords("NO_EXISTE", -1, out g_cantidad, 0, "", ref parametros, ref g_ownerData));
            Assert.Equal("Proveedor no existe: NO_EXISTE", ex.Message);
        }

        [Fact]
        public void AS_GetProviderNames_devuelve_los_proveedores()
        {
            using KNmPssec knm = g_servidor.Logueado();
            knm.AS_ApplyUpdates("NOMBRES", new object[0], 0, out g_cantidad, ref g_ownerData);
            Assert.Contains("NOMBRES", (string)knm.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_devuelve_la_respuesta_del_servidor()
        {
            using KNmPssec knm = g_servidor.Logueado();
            g_ownerData = "datos";
            Assert.Equal("datos", knm.AS_GetParams("P", ref g_ownerData));
        }

        [Fact]
        public void AS_RowRequest_devuelve_la_respuesta_del_servidor()
        {
            using KNmPssec knm = g_servidor.Logueado();
            Assert.Equal(new object[] { 3, "fila" }, knm.AS_RowRequest("P", new object[] { 3, "fila" }, 0, ref g_ownerData));
        }

        [Fact]
        public void AS_Execute_devuelve_Params_y_OwnerData_del_servidor()
        {
            using KNmPssec knm = g_servidor.Logueado();
            object parametros = new object[] { 5 };
            knm.AS_Execute("P", "UPDATE T", ref parametros, ref g_ownerData);
            Assert.Equal(new object[] { 5 }, parametros);
            Assert.Equal("UPDATE T", g_ownerData);
        }

        [Fact]
        public void AS_DataRequest_envia_DBNull_como_arreglo_vacio()
        {
            using KNmPssec knm = g_servidor.Logueado();
            Assert.Equal(new object[] { "" }, knm.AS_DataRequest("P", DBNull.Value));
        }

        [Fact]
        public void Generic_envia_DBNull_como_arreglo_vacio()
        {
            using KNmPssec knm = g_servidor.Logueado();
            object salida;
            Assert.Equal(1, knm.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_la_fecha_del_servidor()
        {
            using KNmPssec knm = g_servidor.Logueado();
            Assert.InRange(knm.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_envia_el_programa()
        {
            using KNmPssec knm = g_servidor.Logueado();
            knm.ActualizarSalidas("KNMPSSEC");
            Assert.True(g_servidor.Recibio("ActualizarSalidas(\"KNMPSSEC\")"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_el_arreglo_del_servidor()
        {
            using KNmPssec knm = g_servidor.Logueado();
            object salida;
            knm.BuscarPathProgramaArreglo(new object[] { "PRG1", "PRG2" }, "", "U", "ADMIN", out salida);
            Assert.Equal(new object[] { "PRG1", "PRG2" }, salida);
        }

        [Fact]
        public void GenerarRMT_devuelve_el_resultado_del_servidor()
        {
            using KNmPssec knm = g_servidor.Logueado();
            Assert.Equal(3, knm.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_envia_los_datos()
        {
            using KNmPssec knm = g_servidor.Logueado();
            knm.AsignaEmpresa(new object[] { "EMP01" });
            Assert.True(g_servidor.Recibio("AsignaEmpresa([\"EMP01\"])"));
        }

        [Fact]
        public void EjecutarSQL_devuelve_resultado_datos_y_error()
        {
            using KNmPssec knm = g_servidor.Logueado();
            object salida;
            string error;
            Assert.Equal(0, knm.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1" }, salida);
            Assert.Equal("", error);
        }

        [Fact]
        public void DiviPol_devuelve_resultado_datos_y_error()
        {
            using KNmPssec knm = g_servidor.Logueado();
            object salida;
            string error;
            Assert.Equal(0, knm.DiviPol(new object[] { "11001" }, out salida, out error));
            Assert.Equal(new object[] { "11001" }, salida);
            Assert.Equal("", error);
        }

        [Fact]
        public void Dispose_cierra_el_canal_y_las_llamadas_siguientes_dan_COMException()
        {
            using KNmPssec knm = g_servidor.Logueado();
            // This explicit Dispose runs before the using statement's own Dispose, so the test
            // also relies on a second Dispose not throwing.
            knm.Dispose();
            Assert.Throws<COMException>(() => knm.BuscarFechaServidor());
        }
    }

    //Caida del AppServer: cada test con su propio stand-in, que se reinicia en el mismo puerto
    public class RecuperacionTests
    {
        /// <summary>
        /// After a restart, a call that cannot recover is expected to give a COMException whose
        /// message ends with this text.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        [Fact]
        public void Una_llamada_que_recupera_se_loguea_de_nuevo_y_reintenta()
        {
            using Servidor servidor = new Servidor();
            KNmPssec knm = servidor.Logueado();
            // The restarted process starts with a session that is not logged in, so the next call
            // is refused until KNmPssec logs in again.
            servidor.Reiniciar();
            object salida;
            string error;
            Assert.Equal(0, knm.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1" }, salida);
            // Reiniciar cleared the earlier output, so this line can only come from a new login.
            // It was sent with the ADMIN user from the first login, before the retried EjecutarSQL
            // succeeded.
            Assert.True(servidor.Recibio("ProgramLogin([\"ADMIN\"])"));
        }

        [Fact]
        public void Una_llamada_que_no_recupera_da_COMException_de_inactividad()
        {
            using Servidor servidor = new Servidor();
            KNmPssec knm = servidor.Logueado();
            servidor.Reiniciar();
            object salida;
            // Unlike EjecutarSQL, Generic is expected not to log in again, and only the end of the
            // exception message is checked.
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => knm.Generic(new object[] { 1 }, out salida)).Message);
        }

        [Fact]
        public void Un_nuevo_login_rechazado_da_COMException_con_el_error_del_servidor()
        {
            using Servidor servidor = new Servidor();
            // The login with an empty user is rejected. After the restart, the recovery login made
            // with that same user is rejected too, and its error becomes the exception message.
            KNmPssec knm = servidor.Logueado("");
            servidor.Reiniciar();
            Assert.Equal("Usuario requerido", Assert.Throws<COMException>(() => knm.AS_GetProviderNames()).Message);
            servidor.Dispose();
            Assert.Throws<COMException>(() => knm.AS_GetProviderNames());
        }
    }
}
