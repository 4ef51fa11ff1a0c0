//STUB: stands in for the Kactus application server, which can't be had here. A plain console
//program (net48, run by Mono) that hosts the project's own contract IAppServerService over
//net.tcp and computes each answer from what it receives. Usage: mono AppServer.exe [port]
using KNmPssecBD.ServiceReference;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Servicio : IAppServerService
    {
        //Tablas de los proveedores, compartidas por todas las sesiones
        static readonly Dictionary<string, List<object>> g_tablas = new Dictionary<string, List<object>>();
        bool g_logueado;

        static string Texto(object p_valor)
        {
            object[] arreglo = p_valor as object[];
            if (arreglo != null)
                return "[" + string.Join(", ", arreglo.Select(Texto)) + "]";
            return p_valor == null ? "null" : p_valor is string ? "\"" + p_valor + "\"" : p_valor.ToString();
        }

        void Recibido(string p_operacion, params object[] p_argumentos)
        {
            Console.WriteLine(p_operacion + "(" + string.Join(", ", p_argumentos.Select(Texto)) + ")");
            if (!g_logueado && p_operacion != "ProgramLogin")
                throw new FaultException("Sesion no iniciada");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Recibido("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (g_tablas)
            {
                List<object> tabla;
                if (!g_tablas.TryGetValue(ProviderName, out tabla))
                    g_tablas[ProviderName] = tabla = new List<object>();
                tabla.AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Recibido("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object[] registros;
            lock (g_tablas)
            {
                if (!g_tablas.ContainsKey(ProviderName))
                    throw new FaultException("Proveedor no existe: " + ProviderName);
                registros = g_tablas[ProviderName].Take(Count >= 0 ? Count : int.MaxValue).ToArray();
            }
            RecsOut = registros.Length;
            return registros;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Recibido("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Recibido("AS_GetProviderNames");
            lock (g_tablas)
                return string.Join(",", g_tablas.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Recibido("AS_GetParams", ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Recibido("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Recibido("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            OwnerData = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibido("ProgramLogin", (object)pDataIN);
            pDataOUT = null;
            pStError = "Usuario requerido";
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
                return 1;
            g_logueado = true;
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Recibido("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Recibido("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Recibido("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Recibido("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Recibido("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Recibido("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibido("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int DiviPol(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Recibido("DiviPol", (object)pDataIn);
            pDataOut = pDataIn;
            pStError = "";
            return 0;
        }
    }

    //Mono ignora [ServiceKnownType] en operaciones sincronas: se agrega object[] a los tipos conocidos
    class Serializador : DataContractSerializerOperationBehavior
    {
        public Serializador(OperationDescription p_operacion) : base(p_operacion) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }).ToList());
        }
    }

    //Mono no pone RelatesTo en la respuesta de un FaultException: sin el, el cliente no la reconoce
    class Errores : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (!(error is FaultException) || OperationContext.Current == null)
                return;
            fault = Message.CreateMessage(version, new FaultCode("Sender"), error.Message, (string)null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            string puerto = args.Length > 0 ? args[0] : "8090";
            ServiceHost host = new ServiceHost(typeof(Servicio));
            ServiceEndpoint punto = host.AddServiceEndpoint(typeof(IAppServerService),
                new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/");
            foreach (OperationDescription operacion in punto.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new Serializador(operacion));
            }
            host.Open();
            foreach (ChannelDispatcher despachador in host.ChannelDispatchers)
                despachador.ErrorHandlers.Add(new Errores());
            Console.WriteLine("AppServer escuchando en el puerto " + puerto);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
