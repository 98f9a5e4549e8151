/*
 * Console client that connects to the host and port given as its first two arguments and logs in
 * with the next two. It then prints the server date, sends and reads back a packet for provider
 * dspEmpleados, and runs a query under company 01.
 */
using System;
using System.Text;

namespace KNmCotraBD.Example
{
    /// <summary>
    /// Hace la parte del cliente Kactus: KNmCotraBD.Example host puerto usuario clave
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            using (var cliente = new KNmCotra())
            {
                // With fewer than four arguments, the indexing throws IndexOutOfRangeException
                // here or at the login below.
                cliente.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                Console.WriteLine("ProgramLogin: " + cliente.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) + " " + error);
                Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());

                // The company must be assigned before EjecutarSQL so that the query runs under it.
                cliente.AsignaEmpresa(new object[] { "01" });
                object ownerData = "";
                int errores, registros;
                cliente.AS_ApplyUpdates("dspEmpleados", Encoding.UTF8.GetBytes("EMPLEADOS"), 0, out errores, ref ownerData);
                object parametros = DBNull.Value;
                var paquete = (byte[])cliente.AS_GetRecords("dspEmpleados", -1, out registros, 0, "", ref parametros, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString(paquete));

                Console.WriteLine("EjecutarSQL: " + cliente.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out datos, out error)
                    + " " + string.Join(" ", (object[])datos));
            }
        }
    }
}
