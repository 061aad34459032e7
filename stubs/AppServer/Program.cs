// Stand-in for the application server: hosts AppServer at net.tcp://localhost:PORT/IKNmPsuviWCF
// through a message-level endpoint, because Mono's typed dispatcher passes no known types and its
// typed faults never reach a .NET client.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmPsuviBD.ServiceReference;

namespace AppServerStub
{
    [ServiceContract(Namespace = AppServer.Ns, SessionMode = SessionMode.Required)]
    public interface IMessageEndpoint
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Process(Message request);
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            AppServer.User = args[1];
            AppServer.Password = args[2];
            ServiceHost host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IMessageEndpoint), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + args[0] + "/IKNmPsuviWCF");
            host.Open();
            Console.WriteLine("listening");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// Writes the response wrapper: the result, then each ref and out parameter in declared order.
    /// </summary>
    class ResponseWriter : BodyWriter
    {
        readonly MethodInfo method;
        readonly object result;
        readonly object[] args;

        public ResponseWriter(MethodInfo method, object result, object[] args) : base(true)
        {
            this.method = method;
            this.result = result;
            this.args = args;
        }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            writer.WriteStartElement(method.Name + "Response", AppServer.Ns);
            if (method.ReturnType != typeof(void))
                AppServer.Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
            foreach (ParameterInfo p in method.GetParameters().Where(p => p.ParameterType.IsByRef))
                AppServer.Serializer(p.ParameterType.GetElementType(), p.Name).WriteObject(writer, args[p.Position]);
            writer.WriteEndElement();
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public partial class AppServer : IMessageEndpoint
    {
        public const string Ns = "http://kactus";

        public static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type, name, Ns, new[] { typeof(object[]) });
        }

        public Message Process(Message request)
        {
            MethodInfo method = typeof(IKNmPsuviWCF).GetMethods().First(m =>
                m.GetCustomAttribute<OperationContractAttribute>().Action == request.Headers.Action);
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            XmlDictionaryReader reader = request.GetReaderAtBodyContents();
            reader.ReadStartElement(method.Name, Ns);
            foreach (ParameterInfo p in parameters.Where(p => !p.IsOut))
                args[p.Position] = Serializer(p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType, p.Name).ReadObject(reader);
            Console.WriteLine(method.Name + " " + string.Join(" ", parameters.Where(p => !p.IsOut).Select(p => Text(args[p.Position]))));
            try
            {
                object result;
                lock (Tables)
                    result = method.Invoke(this, args);
                OperationContractAttribute contract = method.GetCustomAttribute<OperationContractAttribute>();
                return Message.CreateMessage(request.Version, contract.ReplyAction, new ResponseWriter(method, result, args));
            }
            catch (TargetInvocationException e) when (e.InnerException is FaultException)
            {
                MessageFault fault = MessageFault.CreateFault(new FaultCode("Receiver"), e.InnerException.Message);
                return Message.CreateMessage(request.Version, fault, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
        }

        static string Text(object value)
        {
            object[] array = value as object[];
            return array == null ? Convert.ToString(value) : "{" + string.Join(", ", array.Select(Text)) + "}";
        }
    }
}
