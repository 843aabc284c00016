using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates the channel to the application server at net.tcp://host:port/{contract name}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }
        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            KnownTypesSerializer.Apply(factory.Endpoint.Contract);
            this.Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Builds each operation's serializer with the known types that the contract's operations
    /// declare. Mono ignores [ServiceKnownType], so an object[] inside an object-typed value fails
    /// without it, on the client and on the server alike; AS_GetProviderNames declares none of its
    /// own, though it returns an object[].
    /// </summary>
    public class KnownTypesSerializer : DataContractSerializerOperationBehavior
    {
        private List<Type> knownTypes;
        public KnownTypesSerializer(OperationDescription operation, List<Type> knownTypes) : base(operation) { this.knownTypes = knownTypes; }
        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, this.knownTypes);
        }
        public static void Apply(ContractDescription contract)
        {
            List<Type> knownTypes = contract.Operations.SelectMany(o => o.KnownTypes).Distinct().ToList();
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesSerializer(operation, knownTypes));
            }
        }
    }
}
