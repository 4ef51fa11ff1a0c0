//Ejemplo: hace el papel del cliente Delphi/MIDAS que usa KNmPssec.
//Uso: dotnet run --project example -- [host] [puerto] [usuario]
using KNmPssecBD;
using System;

/// <summary>
/// Renders a value for the console. Nested object arrays are expanded recursively, so the delta
/// below prints as [[1, Bogota], [2, Medellin]], and anything else goes through Convert.ToString.
/// </summary>
class Program
{
    static string Texto(object p_valor)
    {
        object[] arreglo = p_valor as object[];
        return arreglo == null ? Convert.ToString(p_valor) : "[" + string.Join(", ", Array.ConvertAll(arreglo, Texto)) + "]";
    }

    static void Main(string[] args)
    {
        KNmPssec servidor = new KNmPssec();
        servidor.Set_Appserver(args.Length > 0 ? args[0] : "localhost", args.Length > 1 ? args[1] : "8090");
        object datosSalida;
        string error;
        // A result of 1 means the login was rejected. The error text is then printed and no
        // further call is made.
        if (servidor.ProgramLogin(new object[] { args.Length > 2 ? args[2] : "ADMIN" }, out datosSalida, out error) == 1)
        {
            Console.WriteLine(error);
            return;
        }
        int errores, recsOut;
        object ownerData = null, parametros = DBNull.Value;
        object delta = new object[] { new object[] { 1, "Bogota" }, new object[] { 2, "Medellin" } };
        // The two rows are sent under provider CIUDADES before AS_GetRecords asks that same
        // provider for its records, and one ownerData variable is passed by ref to both calls.
        servidor.AS_ApplyUpdates("CIUDADES", delta, 0, out errores, ref ownerData);
        object registros = servidor.AS_GetRecords("CIUDADES", -1, out recsOut, 0, null, ref parametros, ref ownerData);
        Console.WriteLine("CIUDADES (" + recsOut + "): " + Texto(registros));
        Console.WriteLine("Proveedores: " + servidor.AS_GetProviderNames());
        Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());
        Console.WriteLine("Generic: " + servidor.Generic(new object[] { "hola", 7 }, out datosSalida) + " " + Texto(datosSalida));
        // Dispose comes after every call, because the tests expect any call made after Dispose to
        // give a COMException.
        servidor.Dispose();
    }
}
