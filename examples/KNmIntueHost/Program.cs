// Does what the Delphi payroll client does with KNmIntue:
// KNmIntueHost.exe ADDRESS SERVICE USER PASSWORD COMPANY PROVIDER
using System;
using System.Data;
using System.IO;
using KNmIntueBD;

namespace KNmIntueHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (var nomina = new KNmIntue())
            {
                // args[0] is the host:port and args[1] the service name. The argument count is not
                // checked, so fewer than six arguments throws IndexOutOfRangeException on the
                // first missing one.
                nomina.Set_Appserver(args[0], args[1]);

                object usuario;
                string pStError;
                // A return of 1 means the login was refused. pStError then holds the reason, and
                // the program exits with code 1.
                if (nomina.ProgramLogin(new object[] { args[2], args[3] }, out usuario, out pStError) == 1)
                {
                    Console.WriteLine(pStError);
                    return 1;
                }
                Console.WriteLine("Usuario: " + string.Join(" - ", (object[])usuario));

                // int.Parse throws a FormatException if COMPANY is not a number.
                nomina.AsignaEmpresa(new object[] { int.Parse(args[4]) });
                Console.WriteLine("Fecha del servidor: " + nomina.BuscarFechaServidor());

                Midas.IAppServer midas = nomina;
                int filas;
                object pParams = DBNull.Value, pOwnerData = null;
                // Count -1 asks for every row. The result is a DataSet XML package with its
                // schema, which the next lines read back to list the rows.
                var paquete = (byte[])midas.AS_GetRecords(args[5], -1, out filas, 0, "", ref pParams, ref pOwnerData);
                var datos = new DataSet();
                datos.ReadXml(new MemoryStream(paquete));
                Console.WriteLine(args[5] + ": " + filas + " filas");
                foreach (DataRow fila in datos.Tables[0].Rows)
                {
                    Console.WriteLine("  " + string.Join(" | ", fila.ItemArray));
                }
            }
            return 0;
        }
    }
}
