/*
 * Queues audit records in memory and sends them one at a time as XML to a TCP audit server. Two
 * background threads share one static socket, stream and queue. Start resolves the endpoint and
 * launches both threads, and SendAuditMsg stamps each record, enqueues it and wakes the sender.
 * The keep-alive thread reconnects once a minute if the socket has dropped and signals when it
 * connects. The sender writes the record at the head of the queue, waits for any reply, and only
 * then dequeues it; the MsgQueue lock guards the queue, socket and stream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ControlService.Application.Audit
{
    public class AuditMsgSender
    {
        public const string Version = "1.1";
        public const string SystemType = "CNS";
        /// <summary>
        /// A record is refused only when more than this many are already queued. With 1000 queued,
        /// the check 1000 &gt; 1000 is false and the record is added, so the queue can reach 1001
        /// before the next one is dropped.
        /// </summary>
        public const int AuditMessageQueueLimit = 1000;

        public static readonly string SystemName = Environment.MachineName;
        /// <summary>
        /// Serializes Start, Stop and SendAuditMsg, so stamping and id numbering happen one caller
        /// at a time.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Set by SendAuditMsg after each enqueue and cleared by the sender thread once it wakes.
        /// </summary>
        private static readonly ManualResetEvent MessageEvent = new ManualResetEvent(false);
        private static readonly ManualResetEvent StopEvent = new ManualResetEvent(false);
        /// <summary>
        /// Set by the keep-alive thread after a successful connect, so records already queued go
        /// out without waiting for a new message.
        /// </summary>
        private static readonly ManualResetEvent ConnectedEvent = new ManualResetEvent(false);

        private static readonly XmlWriterSettings Settings = new XmlWriterSettings()
            {ConformanceLevel = ConformanceLevel.Auto, Indent = true};

        /// <summary>
        /// Incremented under SyncRoot, starting at 0; Start does not reset it, so ids keep rising
        /// across stop and restart.
        /// </summary>
        private static int _id;
        private static IPEndPoint _ipEndPoint;
        /// <summary>
        /// Volatile because both worker threads read it outside any lock to decide when to leave
        /// their loops.
        /// </summary>
        private static volatile bool _started;
        private static Thread _senderThread;
        private static Thread _keepConnectionAliveThread;
        private static NetworkStream _networkStream;
        /// <summary>
        /// Starts as an unconnected socket, so Connected is false and the first keep-alive tick
        /// replaces it with a connected one.
        /// </summary>
        private static Socket _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        private static readonly Queue<AuditMsgBase> MsgQueue = new Queue<AuditMsgBase>();

        /// <summary>
        /// A literal address in hostName is used as it is; otherwise DNS is queried and the last
        /// IPv4 entry wins, so with two IPv4 addresses in the list the second is used. A failed
        /// lookup or a lookup with no IPv4 result throws CDSException and starts nothing. A call
        /// while already started returns without resolving again.
        /// </summary>
        public static void Start(string hostName, int port)
        {
            lock (SyncRoot)
            {
                if (_started)
                {
                    return;
                }

                IPAddress ipAddr;
                try
                {
                    if (!IPAddress.TryParse(hostName, out ipAddr))
                    {
                        IPHostEntry ipHostEntry = Dns.GetHostEntry(hostName);
                        if (ipHostEntry != null && ipHostEntry.AddressList != null && ipHostEntry.AddressList.Length != 0)
                        {
                            foreach (IPAddress ip in ipHostEntry.AddressList)
                            {
                                if (ip.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    ipAddr = ip;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    throw new CDSException(CDSException.CAN_NOT_CONNECT_TO_AUDIT_SERVER);
                }

                if (ipAddr == null)
                {
                    throw new CDSException(CDSException.CAN_NOT_CONNECT_TO_AUDIT_SERVER);
                }

                _ipEndPoint = new IPEndPoint(ipAddr, port);

                // Events are reset before the threads start, so a stop or message signal left from
                // an earlier run does not wake them at once.
                StopEvent.Reset();
                MessageEvent.Reset();
                ConnectedEvent.Reset();

                // Must be set before the threads start, because each loop exits immediately when
                // it reads false.
                _started = true;
                _keepConnectionAliveThread = new Thread(KeepConnectionAliveMethod);
                _keepConnectionAliveThread.IsBackground = true;
                _keepConnectionAliveThread.Start();

                _senderThread = new Thread(SenderMethod);
                _senderThread.IsBackground = true;
                _senderThread.Start();
            }
        }

        /// <summary>
        /// Clears _started before setting StopEvent, so both threads see false when they wake. The
        /// joins run while SyncRoot is held, so a concurrent SendAuditMsg blocks until both threads
        /// have ended, then finds the sender stopped and drops its record.
        /// </summary>
        public static void Stop()
        {
            lock (SyncRoot)
            {
                if (!_started)
                {
                    return;
                }

                _started = false;
                StopEvent.Set();
                _senderThread.Join();
                _keepConnectionAliveThread.Join();
            }
        }

        /// <summary>
        /// When stopped, the record is dropped with no error. Otherwise its header is filled from
        /// the constants, local time and the caller's values. Past the limit the record is written
        /// to the Windows event log as a warning and discarded rather than queued.
        /// </summary>
        public static void SendAuditMsg(AuditMsgBase msg, string user, string connection)
        {
            lock (SyncRoot)
            {
                if (!_started)
                {
                    return;
                }
                msg.Version = Version;
                msg.System = SystemName;
                msg.SystemType = SystemType;
                msg.TimeStamp = DateTime.Now;
                msg.Connection = connection;
                msg.User = user;
                msg.Id = _id++;

                lock (MsgQueue)
                {
                    if ((MsgQueue.Count > AuditMessageQueueLimit))
                    {
                        var failedMessage = msg as AuditMsgMethodCall;

                        var failedMessageString = failedMessage?.ToString() ?? msg.ToString();
                        EventLog.WriteEntry("Cognex Network Service", "Audit Message Limit reached! Auditing failed for: " + failedMessageString, EventLogEntryType.Warning);
                        return;
                    }
                    MsgQueue.Enqueue(msg);
                }
                // One wake-up can cover several sends, because the sender clears the event and
                // then drains everything queued.
                MessageEvent.Set();
            }
        }

        /// <summary>
        /// Waits up to 60 s between checks and exits early when StopEvent is set, so the first
        /// connect attempt comes about a minute after Start. Connecting runs under the MsgQueue
        /// lock, so enqueuing and sending block while Connect blocks. Errors are logged to the
        /// event log and retried on the next tick. On exit the stream and socket are flushed and
        /// closed under the same lock.
        /// </summary>
        protected static void KeepConnectionAliveMethod()
        {
            WaitHandle[] waithandles = new WaitHandle[1] { StopEvent };
            try
            {

                while (_started)
                {
                    WaitHandle.WaitAny(waithandles, 60000);

                    if (!_started)
                    {
                        break;
                    }

                    lock (MsgQueue)
                    {
                        try
                        {
                            // A new socket is made on each attempt, because a socket whose connect
                            // failed is not reused here; the old one is closed first. A failed
                            // Connect leaves the loop through the catch and is retried on the next
                            // tick. A server that does not answer a record within the receive
                            // timeout fails its send.
                            while (!_socket.Connected)
                            {
                                _socket.Close();
                                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
                                    ProtocolType.Tcp);
                                _socket.ReceiveTimeout = 10000;
                                _socket.Connect(_ipEndPoint);
                                _networkStream = new NetworkStream(_socket);
                                ConnectedEvent.Set();
                            }
                        }
                        catch (Exception ex)
                        {
                            EventLog.WriteEntry("Cognex Network Service", ex.ToString(), EventLogEntryType.Error);
                        }
                    }



                }

                lock (MsgQueue)
                {
                    _networkStream?.Flush();
                    _networkStream?.Close();
                    _socket?.Close();
                }
            }
            catch (Exception exc)
            {
                EventLog.WriteEntry("Cognex Network Service", exc.ToString(), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Wakes on a new message, a new connection or stop, then sends from the head of the queue
        /// while the socket stays connected. A record is dequeued only after the server returns at
        /// least one byte. A zero-byte receive leaves the record at the head, so it is written
        /// again on the next pass. The content of the reply is read into a 5000-byte buffer and
        /// never inspected.
        /// </summary>
        protected static void SenderMethod()
        {
            WaitHandle[] waitHandles = new WaitHandle[] { MessageEvent, StopEvent, ConnectedEvent };
            while (_started)
            {
                // All three events are manual-reset, so the message and connect events must be
                // cleared by hand. Otherwise WaitAny would return at once and the loop would spin.
                // StopEvent stays set: the keep-alive thread waits on it too.
                WaitHandle.WaitAny(waitHandles);
                ConnectedEvent.Reset();
                MessageEvent.Reset();

                lock (MsgQueue)
                {
                    while (MsgQueue.Count > 0 && _socket.Connected)
                    {

                        try
                        {                      
                            while (_socket.Connected && (MsgQueue.Count > 0))
                            {
                                AuditMsgBase msg = MsgQueue.Peek();
                                // With default writer settings, disposing the XmlWriter does not
                                // close its output, so the shared NetworkStream stays open across
                                // records.
                                using (XmlWriter writer = XmlWriter.Create(_networkStream, Settings))
                                {
                                    msg.Serializer.Serialize(writer, msg);

                                    writer.Flush();
                                    _networkStream.Flush();
                                    var buffer = new byte[5000];
                                    if (_socket.Receive(buffer) > 0)
                                    {
                                        MsgQueue.Dequeue();
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // On a send or receive error, or no reply in time, the record stays
                            // queued and the connection is closed. Sending resumes when the
                            // keep-alive thread connects again and sets ConnectedEvent.
                            _socket.Close();
                            ConnectedEvent.Reset();
                            break;
                        }

                    }
                }
            }
        }



    }
}
