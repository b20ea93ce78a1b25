// Stand-in for the Kactus application server: hosts IWcfService over net.tcp, on an in-memory SQLite database, with Mono.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using Mono.Data.Sqlite;
using KNmTurtrBD.ServiceReference;

namespace KNmTurtrWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KNmTurtrWCF : IWcfService
    {
        private static SqliteConnection g_Conexion;

        private string g_Usuario;
        private string g_Empresa;

        public static void Main(string[] pArgs)
        {
            g_Conexion = new SqliteConnection("Data Source=:memory:");
            g_Conexion.Open();
            Ejecutar("CREATE TABLE PROGRAMAS (CODIGO, RUTA)", null, -1);
            Ejecutar("CREATE TABLE SALIDAS (PROGRAMA, USUARIO, EMPRESA)", null, -1);
            Ejecutar("CREATE TABLE RMT (ID INTEGER PRIMARY KEY, USUARIO, DATOS)", null, -1);

            string a_Direccion = "net.tcp://localhost:" + pArgs[0] + "/";
            ServiceHost a_Host = new ServiceHost(typeof(KNmTurtrWCF));
            ServiceEndpoint a_Endpoint = a_Host.AddServiceEndpoint(typeof(IWcfService), new NetTcpBinding(SecurityMode.None), a_Direccion);
            // Mono no da a los serializadores los [ServiceKnownType] de las operaciones
            foreach (OperationDescription a_Operacion in a_Endpoint.Contract.Operations)
            {
                a_Operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                a_Operacion.Behaviors.Add(new Serializador(a_Operacion));
            }
            a_Host.Open();
            // Mono envía las fallas sin RelatesTo y con un texto fijo
            foreach (ChannelDispatcher a_Dispatcher in a_Host.ChannelDispatchers)
            {
                a_Dispatcher.ErrorHandlers.Add(new ManejadorErrores());
            }
            Console.WriteLine("Escuchando en " + a_Direccion);
            Thread.Sleep(Timeout.Infinite);
        }

        // Ejecuta pSql con los ? ligados en orden a pValores; devuelve hasta pMaximo filas (-1: todas)
        private static object[] Ejecutar(string pSql, object[] pValores, int pMaximo)
        {
            List<object> a_Filas = new List<object>();
            if (pSql == "")
            {
                return a_Filas.ToArray();
            }
            lock (g_Conexion)
            {
                using (SqliteCommand a_Comando = new SqliteCommand(pSql, g_Conexion))
                {
                    foreach (object a_Valor in pValores ?? new object[0])
                    {
                        a_Comando.Parameters.Add(new SqliteParameter { Value = a_Valor });
                    }
                    using (SqliteDataReader a_Lector = a_Comando.ExecuteReader())
                    {
                        while (a_Filas.Count != pMaximo && a_Lector.Read())
                        {
                            object[] a_Fila = new object[a_Lector.FieldCount];
                            a_Lector.GetValues(a_Fila);
                            a_Filas.Add(a_Fila.Select(v => v is DBNull ? null : v).ToArray());
                        }
                    }
                }
            }
            return a_Filas.ToArray();
        }

        private static object Primero(object[] pFilas)
        {
            return pFilas.Length == 0 ? null : ((object[])pFilas[0])[0];
        }

        private void Validar()
        {
            if (g_Usuario == null)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Validar();
            List<object> a_Errores = new List<object>();
            foreach (object[] a_Fila in (object[])Delta)
            {
                if (MaxErrors >= 0 && a_Errores.Count > MaxErrors)
                {
                    break;
                }
                try
                {
                    Ejecutar("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", a_Fila.Select(v => "?")) + ")", a_Fila, -1);
                }
                catch (SqliteException e)
                {
                    a_Errores.Add(e.Message);
                }
            }
            ErrorCount = a_Errores.Count;
            return a_Errores.Count == 0 ? null : a_Errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Validar();
            object[] a_Valores = Params.Length == 1 && "".Equals(Params[0]) ? null : Params;
            object[] a_Filas = Ejecutar(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, a_Valores, Count);
            RecsOut = a_Filas.Length;
            return a_Filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Validar();
            return Primero(Ejecutar((string)Data[0], Data.Skip(1).ToArray(), 1));
        }

        public object AS_GetProviderNames()
        {
            Validar();
            return string.Join(",", Ejecutar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null, -1).Select(f => ((object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Validar();
            return Ejecutar("PRAGMA table_info(" + ProviderName + ")", null, -1).Select(f => ((object[])f)[1]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Validar();
            object[] a_Filas = Ejecutar("SELECT * FROM " + ProviderName + " WHERE rowid = ?", new object[] { Row }, 1);
            return a_Filas.Length == 0 ? null : a_Filas[0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Validar();
            Params = Ejecutar(CommandText, Params as object[] ?? new object[] { Params }, -1);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string a_Usuario = pDataIN[0] as string;
            pDataOUT = new object[0];
            pStError = "";
            if (string.IsNullOrEmpty(a_Usuario))
            {
                pStError = "Usuario no válido";
                return 1;
            }
            g_Usuario = a_Usuario;
            pDataOUT = new object[] { g_Usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = Ejecutar((string)pDataIN[0], pDataIN.Skip(1).ToArray(), -1);
            return pDataOUT.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Validar();
            Ejecutar("INSERT INTO SALIDAS VALUES (?, ?, ?)", new object[] { pStCodProg, g_Usuario, g_Empresa }, -1);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Validar();
            string a_Parametros = string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams;
            pDataOUT = pArrPrograma.Select(c => Primero(Ejecutar("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", new object[] { c }, 1)))
                .Select(r => (object)(r == null ? "" : r + a_Parametros)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Validar();
            return Convert.ToInt32(Primero(Ejecutar("INSERT INTO RMT (USUARIO, DATOS) VALUES (?, ?) RETURNING ID", new object[] { g_Usuario, string.Join(",", pDataIN) }, 1)));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Validar();
            g_Empresa = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Validar();
            pStError = "";
            try
            {
                pDataOUT = Ejecutar((string)pDataIN[0], pDataIN.Skip(1).ToArray(), -1);
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }
    }

    class Serializador : DataContractSerializerOperationBehavior
    {
        private OperationDescription g_Operacion;

        public Serializador(OperationDescription pOperacion) : base(pOperacion)
        {
            g_Operacion = pOperacion;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(g_Operacion.KnownTypes));
        }
    }

    class ManejadorErrores : IErrorHandler
    {
        public bool HandleError(Exception pError)
        {
            return true;
        }

        public void ProvideFault(Exception pError, MessageVersion pVersion, ref Message pFault)
        {
            pFault = Message.CreateMessage(pVersion, MessageFault.CreateFault(new FaultCode("Sender"), pError.Message), null);
            pFault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }
}
