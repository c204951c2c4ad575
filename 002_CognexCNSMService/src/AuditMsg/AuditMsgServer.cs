using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace Cognex.AuditMsg
{
    /// <summary>
    /// Carries one audit message as the XML text of its document.
    /// </summary>
    public class AuditMessageEventArgs : EventArgs
    {
        public AuditMessageEventArgs(string auditMessageXml)
        {
            AuditMessageXml = auditMessageXml;
        }

        public string AuditMessageXml { get; }
    }

    /// <summary>
    /// Receiving end of the control service's AuditMsgSender: a TCP listener that reads
    /// back-to-back XML documents (each may start with a byte order mark and an XML declaration)
    /// from every connection, raises MessageReceived for each and then replies with one byte, on
    /// which the sender drops the message from its queue.
    /// </summary>
    public class AuditMsgServer
    {
        private const byte Acknowledge = 0x06;

        private readonly object _syncRoot = new object();
        private readonly object _raiseLock = new object();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;
        private volatile bool _isRunning;

        /// <param name="secure">TLS on the connection; the sender writes plain TCP, so only false is supported.</param>
        public AuditMsgServer(IPAddress address, int port, bool secure)
        {
            if (secure)
            {
                throw new NotSupportedException("The audit sender writes plain TCP; TLS is not supported.");
            }

            Address = address;
            Port = port;
        }

        public event EventHandler<AuditMessageEventArgs> MessageReceived;

        public IPAddress Address { get; }

        public int Port { get; }

        public bool IsRunning
        {
            get { return _isRunning; }
        }

        /// <summary>
        /// Binds the listener; a bind failure throws to the caller.
        /// </summary>
        public void Start()
        {
            lock (_syncRoot)
            {
                if (_isRunning)
                {
                    return;
                }

                _listener = new TcpListener(Address, Port);
                _listener.Start();
                _isRunning = true;

                var acceptThread = new Thread(AcceptMethod) { IsBackground = true, Name = "AuditMsgServer accept" };
                acceptThread.Start(_listener);
            }
        }

        public void Stop()
        {
            lock (_syncRoot)
            {
                if (!_isRunning)
                {
                    return;
                }

                _isRunning = false;
                _listener.Stop();
                lock (_clients)
                {
                    foreach (var client in _clients)
                    {
                        client.Close();
                    }
                    _clients.Clear();
                }
            }
        }

        private void AcceptMethod(object state)
        {
            var listener = (TcpListener)state;
            while (_isRunning)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // Stop closes the listener, which ends a pending accept.
                    break;
                }

                lock (_clients)
                {
                    _clients.Add(client);
                }
                var clientThread = new Thread(ClientMethod) { IsBackground = true, Name = "AuditMsgServer client" };
                clientThread.Start(client);
            }
        }

        private void ClientMethod(object state)
        {
            var client = (TcpClient)state;
            try
            {
                using (var stream = client.GetStream())
                {
                    var recorder = new RecordingStream(stream);
                    while (_isRunning)
                    {
                        recorder.Recorded.SetLength(0);
                        if (!ReadDocument(recorder))
                        {
                            break;
                        }

                        string xml;
                        using (var reader = new StreamReader(new MemoryStream(recorder.Recorded.ToArray()), Encoding.UTF8, true))
                        {
                            xml = reader.ReadToEnd().Trim();
                        }

                        // One message at a time, so handlers need not be safe for concurrent calls.
                        lock (_raiseLock)
                        {
                            MessageReceived?.Invoke(this, new AuditMessageEventArgs(xml));
                        }

                        stream.WriteByte(Acknowledge);
                        stream.Flush();
                    }
                }
            }
            catch (Exception e)
            {
                // A broken connection or a document that is not well-formed ends this connection;
                // the sender keeps the message and sends it again after reconnecting.
                if (_isRunning)
                {
                    Console.WriteLine($"Audit message connection closed: {e.Message}");
                }
            }
            finally
            {
                lock (_clients)
                {
                    _clients.Remove(client);
                }
                client.Close();
            }
        }

        /// <summary>
        /// Reads exactly one document, up to the end of its root element. The sender sends the next
        /// document only after the reply, so the reader never pulls in bytes of the next one.
        /// Returns false when the peer closed the connection between documents.
        /// </summary>
        private static bool ReadDocument(RecordingStream stream)
        {
            var settings = new XmlReaderSettings { CloseInput = false, DtdProcessing = DtdProcessing.Prohibit };
            try
            {
                using (var reader = XmlReader.Create(stream, settings))
                {
                    while (reader.Read())
                    {
                        if (reader.Depth == 0 &&
                            ((reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement) ||
                             reader.NodeType == XmlNodeType.EndElement))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (XmlException)
            {
                if (stream.Recorded.Length == 0)
                {
                    return false;
                }
                throw;
            }

            if (stream.Recorded.Length == 0)
            {
                return false;
            }
            throw new XmlException("The connection closed inside an audit message.");
        }

        /// <summary>
        /// Read-only pass-through that keeps a copy of every byte read.
        /// </summary>
        private class RecordingStream : Stream
        {
            private readonly Stream _inner;

            public RecordingStream(Stream inner)
            {
                _inner = inner;
            }

            public MemoryStream Recorded { get; } = new MemoryStream();

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position
            {
                get => throw new NotSupportedException();
                set => throw new NotSupportedException();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                var read = _inner.Read(buffer, offset, count);
                Recorded.Write(buffer, offset, read);
                return read;
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }
}
