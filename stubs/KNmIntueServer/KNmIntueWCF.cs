// Stand-in for the Kactus app server: one instance per session, on the SQLite file that Program.Main creates.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;

namespace KNmIntueServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KNmIntueWCF : KNmIntueBD.ServiceReference.IKNmIntueWCF
    {
        public static string g_StConexion;

        private object g_CodUsua;
        private object g_CodEmpr;

        //Comando sql con los valores pValores[pDesde..] en @1, @2, ...:
        internal static SqliteCommand Comando(string pStSql, object[] pValores, int pDesde)
        {
            var conexion = new SqliteConnection(g_StConexion);
            conexion.Open();
            var comando = new SqliteCommand(pStSql, conexion);
            for (int i = pDesde; pValores != null && i < pValores.Length; i++)
            {
                comando.Parameters.AddWithValue("@" + (i - pDesde + 1), pValores[i]);
            }
            return comando;
        }

        private static object Valor(object pValor)
        {
            return pValor is DBNull ? null : pValor;
        }

        //Filas de la consulta, una tras otra:
        private static List<object[]> Filas(SqliteCommand pComando, int pMaximo)
        {
            var filas = new List<object[]>();
            using (pComando.Connection)
            using (var lector = pComando.ExecuteReader())
            {
                while (filas.Count != pMaximo && lector.Read())
                {
                    var fila = new object[lector.FieldCount];
                    lector.GetValues(fila);
                    filas.Add(fila.Select(Valor).ToArray());
                }
            }
            return filas;
        }

        private static object Escalar(SqliteCommand pComando)
        {
            using (pComando.Connection)
            {
                return Valor(pComando.ExecuteScalar());
            }
        }

        internal static int Ejecutar(SqliteCommand pComando)
        {
            using (pComando.Connection)
            {
                return pComando.ExecuteNonQuery();
            }
        }

        //Paquete de datos: las filas como DataSet.WriteXml con esquema, en UTF-8:
        private static byte[] Paquete(string pStTabla, SqliteCommand pComando, int pCount, out int pRecsOut)
        {
            using (pComando.Connection)
            {
                var datos = new DataSet();
                pRecsOut = new SqliteDataAdapter(pComando).Fill(datos, 0, pCount == -1 ? 0 : pCount, pStTabla);
                var salida = new MemoryStream();
                datos.WriteXml(salida, XmlWriteMode.WriteSchema);
                return salida.ToArray();
            }
        }

        private static string[] Columnas(string pStTabla)
        {
            var comando = Comando("SELECT * FROM " + pStTabla + " LIMIT 0", null, 0);
            using (comando.Connection)
            using (var lector = comando.ExecuteReader())
            {
                return Enumerable.Range(0, lector.FieldCount).Select(lector.GetName).ToArray();
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var filas = Filas(Comando("SELECT COD_USUA, NOM_USUA FROM USUARIOS WHERE COD_USUA = @1 AND CLA_USUA = @2", pDataIN, 0), 1);
            pStError = "";
            pDataOUT = filas.FirstOrDefault() ?? new object[0];
            if (filas.Count == 0)
            {
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            g_CodUsua = pDataOUT[0];
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            g_CodEmpr = pDataIN[0];
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            if (Ejecutar(Comando("UPDATE PROGRAMAS SET NUM_SALI = NUM_SALI + 1 WHERE COD_PROG = @1", new object[] { pStCodProg }, 0)) == 0)
            {
                throw new FaultException("Programa no existe: " + pStCodProg);
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(programa => Escalar(Comando("SELECT PATH_PROG FROM PROGRAMAS WHERE COD_PROG = @1", new[] { programa }, 0))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            var valores = new[] { g_CodUsua, g_CodEmpr, string.Join("|", pDataIN) };
            return Convert.ToInt32(Escalar(Comando("INSERT INTO RMT (COD_USUA, COD_EMPR, DATOS) VALUES (@1, @2, @3); SELECT last_insert_rowid()", valores, 0)));
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            var filas = Filas(Comando((string)pDataIN[0], pDataIN, 1), -1);
            pDataOUT = filas.FirstOrDefault() ?? new object[0];
            return filas.Count;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                pDataOUT = Filas(Comando((string)pDataIN[0], null, 0), -1).SelectMany(fila => fila).ToArray();
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            var filas = Filas(Comando("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null, 0), -1);
            return string.Join(",", filas.Select(fila => fila[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string sql = CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText;
            return Paquete(ProviderName, Comando(sql, null, 0), Count, out RecsOut);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var comando = Comando("SELECT * FROM " + ProviderName, null, 0);
            using (comando.Connection)
            {
                var adaptador = new SqliteDataAdapter(comando) { ContinueUpdateOnError = true, MissingSchemaAction = MissingSchemaAction.AddWithKey };
                new SqliteCommandBuilder(adaptador);
                var datos = new DataSet();
                adaptador.Fill(datos, ProviderName);
                datos.ReadXml(new MemoryStream((byte[])Delta), XmlReadMode.DiffGram);
                adaptador.Update(datos, ProviderName);
                ErrorCount = datos.Tables[ProviderName].Rows.Cast<DataRow>().Count(fila => fila.HasErrors);
            }
            return null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Ejecutar(Comando(CommandText, null, 0));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join(",", Columnas(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            int filas;
            var sql = "SELECT * FROM " + ProviderName + " WHERE " + Columnas(ProviderName)[0] + " = @1";
            return Paquete(ProviderName, Comando(sql, new[] { Row }, 0), -1, out filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Escalar(Comando((string)Data[0], Data, 1));
        }
    }
}
