// Stand-in for the IIOP library's channel (Ch.Elca.Iiop.IiopChannel in IIOPChannel.dll). It is carried by
// .NET Remoting's TCP channel: a corbaloc address "corbaloc::host:port/key" reaches the object marshalled
// under "key" on the channel listening at host:port, and object references passed as arguments are
// Remoting references that call back over the same kind of channel.
using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters;
using Ch.Elca.Iiop.IorProfiles;

namespace Ch.Elca.Iiop
{
    /// <summary>
    /// Sends calls to corbaloc addresses and to object references, and serves the objects marshalled in
    /// this process on its port. Properties: "port" (int) and "machineName" (the host written into the
    /// references this channel hands out); "bindTo" limits the listener to one address.
    /// </summary>
    public class IiopChannel : IChannelSender, IChannelReceiver
    {
        private readonly string m_channelName;
        private readonly TcpClientChannel m_clientChannel;
        private readonly IiopServerChannel m_serverChannel;

        public IiopChannel(int port) : this(new Hashtable { { "port", port } })
        {
        }

        public IiopChannel(IDictionary properties)
        {
            Hashtable props = new Hashtable();
            foreach (DictionaryEntry entry in properties)
            {
                props[entry.Key] = entry.Value;
            }
            // Remoting keeps one channel per name, so each port gets its own.
            m_channelName = "iiop:" + props["port"];
            props["name"] = m_channelName;
            m_clientChannel = new TcpClientChannel(new Hashtable { { "name", m_channelName } }, null);
            m_serverChannel = new IiopServerChannel(props);
        }

        public string ChannelName
        {
            get { return m_channelName; }
        }

        public int ChannelPriority
        {
            get { return m_clientChannel.ChannelPriority; }
        }

        public object ChannelData
        {
            get { return m_serverChannel.ChannelData; }
        }

        public string Parse(string url, out string objectURI)
        {
            return m_clientChannel.Parse(CorbaLoc.ToChannelUrl(url), out objectURI);
        }

        public IMessageSink CreateMessageSink(string url, object remoteChannelData, out string objectURI)
        {
            IMessageSink sink = m_clientChannel.CreateMessageSink(CorbaLoc.ToChannelUrl(url), remoteChannelData,
                out objectURI);
            return sink == null ? null : new CorbaLocSink(sink);
        }

        public string[] GetUrlsForUri(string objectURI)
        {
            return m_serverChannel.GetUrlsForUri(objectURI);
        }

        public void StartListening(object data)
        {
            m_serverChannel.StartListening(data);
        }

        public void StopListening(object data)
        {
            m_serverChannel.StopListening(data);
        }

        /// <summary>
        /// Addresses each call made through a corbaloc address to the object the address maps onto.
        /// </summary>
        private class CorbaLocSink : IMessageSink
        {
            private readonly IMessageSink m_next;

            public CorbaLocSink(IMessageSink next)
            {
                m_next = next;
            }

            public IMessageSink NextSink
            {
                get { return m_next; }
            }

            public IMessage SyncProcessMessage(IMessage msg)
            {
                msg.Properties["__Uri"] = CorbaLoc.ToChannelUrl((string)msg.Properties["__Uri"]);
                return m_next.SyncProcessMessage(msg);
            }

            public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
            {
                msg.Properties["__Uri"] = CorbaLoc.ToChannelUrl((string)msg.Properties["__Uri"]);
                return m_next.AsyncProcessMessage(msg, replySink);
            }
        }
    }

    /// <summary>
    /// The receiving half of an IiopChannel: serves this process's marshalled objects on the channel's
    /// port and accepts object references as call arguments.
    /// </summary>
    public class IiopServerChannel : TcpServerChannel
    {
        public IiopServerChannel(IDictionary properties)
            : base(properties, new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full })
        {
        }
    }

    /// <summary>
    /// The connection listener of a server channel. Here the TCP channel listens itself, so the server
    /// channel exposes none and IiopChannel users stop listening by unregistering the channel.
    /// </summary>
    public interface IServerConnectionListener
    {
    }
}
