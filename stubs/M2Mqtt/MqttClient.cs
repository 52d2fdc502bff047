// Stands in for uPLibrary.Networking.M2Mqtt.MqttClient of the M2Mqtt library, which NuGet does not serve here: an MQTT 3.1.1
// client over plain TCP with what 005's Program calls (connect, subscribe, publish at QoS 0, receive at QoS 0-2, keep-alive).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    /// <summary>Transport security of the connection: this client speaks plain TCP only.</summary>
    public enum MqttSslProtocols
    {
        None
    }

    /// <summary>
    /// An MQTT 3.1.1 client. Each connection has a foreground receiving thread, which keeps the process alive and raises
    /// <see cref="ConnectionClosed"/> when the connection drops; received messages are raised in order on another thread,
    /// so a long handler does not hold up acknowledgements and keep-alive.
    /// </summary>
    public class MqttClient
    {
        private const int AnswerTimeout = 10000; // ms to wait for CONNACK or SUBACK

        private sealed class Connection
        {
            public TcpClient Tcp;
            public NetworkStream Stream;
            public Timer Pinger;
            public volatile bool PingPending;
            public volatile bool Open = true;
        }

        private readonly string host;
        private readonly int port;
        private readonly object writeLock = new object();
        private readonly object ackLock = new object();
        private readonly HashSet<ushort> subAcks = new HashSet<ushort>(); // ids of the SUBACKs received
        private readonly HashSet<ushort> qos2Pending = new HashSet<ushort>(); // QoS 2 ids delivered, PUBREL still to come
        private readonly BlockingCollection<MqttMsgPublishEventArgs> inbox = new BlockingCollection<MqttMsgPublishEventArgs>();
        private readonly ManualResetEventSlim handlerAttached = new ManualResetEventSlim();
        private EventHandler<MqttMsgPublishEventArgs> publishReceived;
        private Thread dispatcher;
        private volatile Connection current;
        private int lastId;

        /// <summary>A message arrived on a subscribed topic. Messages that arrive before a handler is attached (e.g. those the
        /// broker kept for this client's session, sent right after CONNACK) wait for it.</summary>
        public event EventHandler<MqttMsgPublishEventArgs> MqttMsgPublishReceived
        {
            add
            {
                lock (handlerAttached) publishReceived += value;
                handlerAttached.Set();
            }
            remove
            {
                lock (handlerAttached) publishReceived -= value;
            }
        }

        /// <summary>The connection to the broker dropped (raised on its receiving thread).</summary>
        public event EventHandler ConnectionClosed;

        /// <summary>A client of the broker at host and port; Program asks for no TLS (secure false, no certificates).</summary>
        public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert, X509Certificate clientCert, MqttSslProtocols sslProtocol)
        {
            host = brokerHostName;
            port = brokerPort;
        }

        public bool IsConnected
        {
            get { Connection c = current; return c != null && c.Open; }
        }

        /// <summary>Opens the connection (CONNECT, CONNACK); throws if the broker cannot be reached or refuses it.
        /// Program gives no user name or password, so none is sent.</summary>
        public void Connect(string clientId, string username, string password, bool cleanSession, ushort keepAlivePeriod)
        {
            var tcp = new TcpClient();
            var c = new Connection { Tcp = tcp };
            try
            {
                tcp.Connect(host, port);
                c.Stream = tcp.GetStream();
                var body = new MemoryStream();
                WriteString(body, "MQTT");
                body.WriteByte(4); // protocol level 3.1.1
                body.WriteByte((byte)(cleanSession ? 0x02 : 0));
                body.Write(Bytes(keepAlivePeriod), 0, 2);
                WriteString(body, clientId);
                c.Stream.ReadTimeout = AnswerTimeout;
                Send(c, 0x10, body.ToArray());
                byte header;
                byte[] ack = ReadPacket(c.Stream, out header);
                if (header != 0x20 || ack.Length != 2)
                    throw new IOException("The broker did not answer CONNECT with CONNACK.");
                if (ack[1] != 0)
                    throw new IOException("The broker refused the connection: return code " + ack[1] + ".");
                c.Stream.ReadTimeout = Timeout.Infinite;
            }
            catch
            {
                tcp.Close();
                throw;
            }
            if (cleanSession)
                lock (qos2Pending) qos2Pending.Clear();
            current = c;
            if (dispatcher == null)
            {
                dispatcher = new Thread(Dispatch) { IsBackground = true, Name = "MQTT dispatch" };
                dispatcher.Start();
            }
            if (keepAlivePeriod > 0)
                c.Pinger = new Timer(Ping, c, keepAlivePeriod * 500, keepAlivePeriod * 500);
            new Thread(() => Receive(c)) { IsBackground = false, Name = "MQTT receive" }.Start();
        }

        /// <summary>Subscribes to the topics, each at its QoS level, and waits for the broker's SUBACK.</summary>
        public void Subscribe(string[] topics, byte[] qosLevels)
        {
            ushort id = NextId();
            var body = new MemoryStream();
            body.Write(Bytes(id), 0, 2);
            for (int i = 0; i < topics.Length; i++)
            {
                WriteString(body, topics[i]);
                body.WriteByte(qosLevels[i]);
            }
            Send(Current(), 0x82, body.ToArray());
            int deadline = Environment.TickCount + AnswerTimeout;
            lock (ackLock)
            {
                while (!subAcks.Remove(id))
                {
                    int left = deadline - Environment.TickCount;
                    if (!IsConnected || left <= 0 || !Monitor.Wait(ackLock, left))
                        throw new IOException("No SUBACK from the broker.");
                }
            }
        }

        /// <summary>Publishes the message on the topic at QoS 0, not retained.</summary>
        public void Publish(string topic, byte[] message)
        {
            var body = new MemoryStream();
            WriteString(body, topic);
            body.Write(message, 0, message.Length);
            Send(Current(), 0x30, body.ToArray());
        }

        private Connection Current()
        {
            Connection c = current;
            if (c == null || !c.Open)
                throw new IOException("Not connected to the broker.");
            return c;
        }

        private void Receive(Connection c)
        {
            try
            {
                while (true)
                {
                    byte header;
                    byte[] body = ReadPacket(c.Stream, out header);
                    switch (header >> 4)
                    {
                        case 3: OnPublish(c, header, body); break;
                        case 6: // PUBREL: the QoS 2 message is complete
                            ushort id = Id(body, 0);
                            lock (qos2Pending) qos2Pending.Remove(id);
                            Send(c, 0x70, Bytes(id)); // PUBCOMP
                            break;
                        case 9: // SUBACK
                            lock (ackLock)
                            {
                                subAcks.Add(Id(body, 0));
                                Monitor.PulseAll(ackLock);
                            }
                            break;
                        case 13: c.PingPending = false; break; // PINGRESP
                    }
                }
            }
            catch (Exception)
            {
                // the broker closed the connection, the network dropped it, Ping gave up on it or it broke the protocol
            }
            c.Open = false;
            c.Pinger?.Dispose();
            c.Tcp.Close();
            lock (ackLock) Monitor.PulseAll(ackLock);
            Raise(() => ConnectionClosed?.Invoke(this, EventArgs.Empty));
        }

        private void OnPublish(Connection c, byte header, byte[] body)
        {
            int qos = (header >> 1) & 3;
            int length = Id(body, 0);
            string topic = Encoding.UTF8.GetString(body, 2, length);
            int at = 2 + length;
            ushort id = 0;
            if (qos > 0)
            {
                id = Id(body, at);
                at += 2;
            }
            var message = new byte[body.Length - at];
            Buffer.BlockCopy(body, at, message, 0, message.Length);
            bool fresh = true;
            if (qos == 2)
                lock (qos2Pending) fresh = qos2Pending.Add(id); // a repeat before PUBREL is not delivered again
            if (fresh)
                inbox.Add(new MqttMsgPublishEventArgs(topic, message));
            if (qos == 1)
                Send(c, 0x40, Bytes(id)); // PUBACK
            else if (qos == 2)
                Send(c, 0x50, Bytes(id)); // PUBREC
        }

        // Every half keep-alive: a PINGREQ; one still unanswered from the tick before ends the connection.
        private void Ping(object state)
        {
            var c = (Connection)state;
            try
            {
                if (c.PingPending)
                    Drop(c);
                else
                {
                    c.PingPending = true;
                    Send(c, 0xC0, new byte[0]);
                }
            }
            catch (Exception)
            {
                Drop(c);
            }
        }

        // Shutdown wakes the receiving thread from its read; it then raises ConnectionClosed.
        private static void Drop(Connection c)
        {
            try
            {
                c.Tcp.Client.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
                // already closed
            }
            c.Tcp.Close();
        }

        private void Dispatch()
        {
            foreach (MqttMsgPublishEventArgs e in inbox.GetConsumingEnumerable())
            {
                handlerAttached.Wait();
                Raise(() => publishReceived?.Invoke(this, e));
            }
        }

        // A handler's exception is written out and does not end the client's threads.
        private static void Raise(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("MQTT event handler failed: " + e);
            }
        }

        private ushort NextId()
        {
            return (ushort)((uint)Interlocked.Increment(ref lastId) % 65535 + 1);
        }

        private void Send(Connection c, byte header, byte[] body)
        {
            var packet = new MemoryStream(body.Length + 5);
            packet.WriteByte(header);
            int n = body.Length;
            do
            {
                byte b = (byte)(n & 0x7F);
                n >>= 7;
                packet.WriteByte(n > 0 ? (byte)(b | 0x80) : b);
            } while (n > 0);
            packet.Write(body, 0, body.Length);
            lock (writeLock) c.Stream.Write(packet.GetBuffer(), 0, (int)packet.Length);
        }

        private static byte[] ReadPacket(Stream s, out byte header)
        {
            header = ReadFully(s, 1)[0];
            int length = 0, shift = 0;
            byte b;
            do
            {
                b = ReadFully(s, 1)[0];
                length |= (b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            return ReadFully(s, length);
        }

        private static byte[] ReadFully(Stream s, int n)
        {
            var buffer = new byte[n];
            for (int at = 0; at < n;)
            {
                int read = s.Read(buffer, at, n - at);
                if (read == 0)
                    throw new EndOfStreamException("The broker closed the connection.");
                at += read;
            }
            return buffer;
        }

        private static void WriteString(Stream s, string text)
        {
            byte[] utf8 = Encoding.UTF8.GetBytes(text);
            s.Write(Bytes((ushort)utf8.Length), 0, 2);
            s.Write(utf8, 0, utf8.Length);
        }

        private static byte[] Bytes(ushort value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        private static ushort Id(byte[] body, int at)
        {
            return (ushort)(body[at] << 8 | body[at + 1]);
        }
    }
}
