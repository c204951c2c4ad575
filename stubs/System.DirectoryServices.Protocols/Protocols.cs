// Stand-in for System.DirectoryServices.Protocols (outside code): Mono's assembly throws
// NotImplementedException in LdapConnection's constructor. This file keeps the same namespace,
// type and member names, but only the members that folders 005, 006 and 010 call, and hands the
// work on to Mono's Novell.Directory.Ldap (connect, bind, search, add, modify, delete, rename).
// As in the framework: a result other than Success makes SendRequest throw
// DirectoryOperationException (Response.ResultCode, Response.ErrorMessage = server message);
// a failed bind or an unreachable server throws LdapException (ErrorCode 49, 81, ...).
namespace System.DirectoryServices.Protocols
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using Mono.Security.Interface;
    using Novell = global::Novell.Directory.Ldap;

    public enum ResultCode
    {
        Success = 0,
        OperationsError = 1,
        ProtocolError = 2,
        TimeLimitExceeded = 3,
        SizeLimitExceeded = 4,
        CompareFalse = 5,
        CompareTrue = 6,
        AuthMethodNotSupported = 7,
        StrongAuthRequired = 8,
        ReferralV2 = 9,
        Referral = 10,
        AdminLimitExceeded = 11,
        UnavailableCriticalExtension = 12,
        ConfidentialityRequired = 13,
        SaslBindInProgress = 14,
        NoSuchAttribute = 16,
        UndefinedAttributeType = 17,
        InappropriateMatching = 18,
        ConstraintViolation = 19,
        AttributeOrValueExists = 20,
        InvalidAttributeSyntax = 21,
        NoSuchObject = 32,
        AliasProblem = 33,
        InvalidDNSyntax = 34,
        AliasDereferencingProblem = 36,
        InappropriateAuthentication = 48,
        InsufficientAccessRights = 50,
        Busy = 51,
        Unavailable = 52,
        UnwillingToPerform = 53,
        LoopDetect = 54,
        SortControlMissing = 60,
        OffsetRangeError = 61,
        NamingViolation = 64,
        ObjectClassViolation = 65,
        NotAllowedOnNonLeaf = 66,
        NotAllowedOnRdn = 67,
        EntryAlreadyExists = 68,
        ObjectClassModificationsProhibited = 69,
        ResultsTooLarge = 70,
        AffectsMultipleDsas = 71,
        VirtualListViewError = 76,
        Other = 80
    }

    public enum SearchScope
    {
        Base = 0,
        OneLevel = 1,
        Subtree = 2
    }

    /// <summary>
    /// Only Anonymous and Basic exist here; the framework's AuthType also offers Negotiate, Ntlm,
    /// Kerberos and other methods.
    /// </summary>
    public enum AuthType
    {
        Anonymous = 0,
        Basic = 1
    }

    public enum DirectoryAttributeOperation
    {
        Add = 0,
        Delete = 1,
        Replace = 2
    }

    public delegate bool VerifyServerCertificateCallback(LdapConnection connection, X509Certificate certificate);

    public class DirectoryException : Exception
    {
        public DirectoryException(string message) : base(message)
        {
        }

        public DirectoryException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class DirectoryOperationException : DirectoryException
    {
        public DirectoryOperationException(DirectoryResponse response, string message) : base(message)
        {
            Response = response;
        }

        public DirectoryResponse Response { get; private set; }
    }

    public class LdapException : DirectoryException
    {
        public LdapException(int errorCode, string message, string serverErrorMessage) : base(message)
        {
            ErrorCode = errorCode;
            ServerErrorMessage = serverErrorMessage;
        }

        public int ErrorCode { get; private set; }

        public string ServerErrorMessage { get; private set; }
    }

    /// <summary>
    /// Host and port of the server. "host:port" in the string form sets the port too.
    /// </summary>
    public class LdapDirectoryIdentifier
    {
        public LdapDirectoryIdentifier(string server) : this(server, 389)
        {
        }

        public LdapDirectoryIdentifier(string server, int portNumber)
        {
            int colon = server.LastIndexOf(':');
            int port;
            if (colon > 0 && int.TryParse(server.Substring(colon + 1), out port))
            {
                server = server.Substring(0, colon);
                portNumber = port;
            }
            Servers = new[] { server };
            PortNumber = portNumber;
        }

        public string[] Servers { get; private set; }

        public int PortNumber { get; private set; }
    }

    public class LdapSessionOptions
    {
        public int ProtocolVersion { get; set; } = 3;

        public bool SecureSocketLayer { get; set; }

        public VerifyServerCertificateCallback VerifyServerCertificate { get; set; }
    }

    public class LdapConnection : IDisposable
    {
        private static readonly object SslConnectLock = new object();

        /// <summary>
        /// Novell's reader thread dies on a stream closed under it (an ObjectDisposedException that
        /// ends the process), so a connection is never disconnected: Dispose keeps it for the next
        /// connection to the same server, which binds it again with its own credentials.
        /// </summary>
        private static readonly Dictionary<string, Stack<Novell.LdapConnection>> Idle = new Dictionary<string, Stack<Novell.LdapConnection>>();
        private readonly LdapDirectoryIdentifier _identifier;
        private NetworkCredential _credential;
        private Novell.LdapConnection _ldap;
        private bool _bound;

        public LdapConnection(string server) : this(new LdapDirectoryIdentifier(server))
        {
        }

        /// <summary>
        /// Both shorter constructors pick Basic in this stub, whereas the framework's connection
        /// defaults to Negotiate when no AuthType is given.
        /// </summary>
        public LdapConnection(LdapDirectoryIdentifier identifier) : this(identifier, null, AuthType.Basic)
        {
        }

        public LdapConnection(LdapDirectoryIdentifier identifier, NetworkCredential credential) : this(identifier, credential, AuthType.Basic)
        {
        }

        public LdapConnection(LdapDirectoryIdentifier identifier, NetworkCredential credential, AuthType authType)
        {
            _identifier = identifier;
            _credential = credential;
            AuthType = authType;
        }

        public AuthType AuthType { get; set; }

        public NetworkCredential Credential
        {
            set { _credential = value; }
        }

        public TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(2);

        public LdapSessionOptions SessionOptions { get; } = new LdapSessionOptions();

        public void Bind()
        {
            Connect();
            string dn = null;
            string password = null;
            if (AuthType != AuthType.Anonymous && _credential != null)
            {
                dn = _credential.UserName;
                password = _credential.Password;
            }
            try
            {
                _ldap.Bind(SessionOptions.ProtocolVersion, dn, password);
            }
            catch (Novell.LdapException ex)
            {
                throw new LdapException(ex.ResultCode, ex.resultCodeToString(), ex.LdapErrorMessage);
            }
            _bound = true;
        }

        public void Bind(NetworkCredential newCredential)
        {
            _credential = newCredential;
            Bind();
        }

        public DirectoryResponse SendRequest(DirectoryRequest request)
        {
            if (!_bound)
            {
                Bind();
            }

            DirectoryResponse response;
            var search = request as SearchRequest;
            if (search != null)
            {
                response = new SearchResponse();
            }
            else if (request is AddRequest)
            {
                response = new AddResponse();
            }
            else if (request is ModifyRequest)
            {
                response = new ModifyResponse();
            }
            else if (request is DeleteRequest)
            {
                response = new DeleteResponse();
            }
            else if (request is ModifyDNRequest)
            {
                response = new ModifyDNResponse();
            }
            else
            {
                // Every other request type is refused with NotSupportedException, while the
                // framework also serves requests such as CompareRequest and ExtendedRequest.
                throw new NotSupportedException(request.GetType().Name);
            }

            var cons = new Novell.LdapSearchConstraints();
            cons.TimeLimit = (int)Timeout.TotalMilliseconds;
            cons.MaxResults = 0;
            cons.BatchSize = 0;
            if (request.Controls.Count > 0)
            {
                var controls = new Novell.LdapControl[request.Controls.Count];
                for (int i = 0; i < controls.Length; i++)
                {
                    DirectoryControl c = request.Controls[i];
                    controls[i] = new Novell.LdapControl(c.Type, c.IsCritical, ToSbytes(c.GetValue()));
                }
                cons.setControls(controls);
            }

            try
            {
                if (search != null)
                {
                    Search(search, (SearchResponse)response, cons);
                }
                else if (request is AddRequest)
                {
                    var add = (AddRequest)request;
                    var set = new Novell.LdapAttributeSet();
                    foreach (DirectoryAttribute a in add.Attributes)
                    {
                        set.Add(a.ToNovell());
                    }
                    _ldap.Add(new Novell.LdapEntry(add.DistinguishedName, set), cons);
                }
                else if (request is ModifyRequest)
                {
                    var modify = (ModifyRequest)request;
                    var mods = new Novell.LdapModification[modify.Modifications.Count];
                    for (int i = 0; i < mods.Length; i++)
                    {
                        mods[i] = new Novell.LdapModification((int)modify.Modifications[i].Operation, modify.Modifications[i].ToNovell());
                    }
                    _ldap.Modify(modify.DistinguishedName, mods, cons);
                }
                else if (request is DeleteRequest)
                {
                    _ldap.Delete(((DeleteRequest)request).DistinguishedName, cons);
                }
                else
                {
                    var rename = (ModifyDNRequest)request;
                    if (rename.NewParentDistinguishedName == null)
                    {
                        _ldap.Rename(rename.DistinguishedName, rename.NewName, rename.DeleteOldRdn, cons);
                    }
                    else
                    {
                        _ldap.Rename(rename.DistinguishedName, rename.NewName, rename.NewParentDistinguishedName, rename.DeleteOldRdn, cons);
                    }
                }
            }
            catch (Novell.LdapException ex)
            {
                // Codes from 81 up are the client's own (server down, timeout, bad filter...).
                if (ex.ResultCode > (int)ResultCode.Other)
                {
                    throw new LdapException(ex.ResultCode, ex.resultCodeToString(), ex.LdapErrorMessage);
                }
                response.ResultCode = (ResultCode)ex.ResultCode;
                response.ErrorMessage = ex.LdapErrorMessage;
                response.MatchedDN = ex.MatchedDN;
                throw new DirectoryOperationException(response, ex.resultCodeToString());
            }

            return response;
        }

        public void Dispose()
        {
            if (_ldap != null && _ldap.Connected)
            {
                lock (Idle)
                {
                    Stack<Novell.LdapConnection> idle;
                    if (!Idle.TryGetValue(IdleKey, out idle))
                    {
                        Idle[IdleKey] = idle = new Stack<Novell.LdapConnection>();
                    }
                    idle.Push(_ldap);
                }
            }
            // Clearing the handle and the bound flag leaves the object usable: a later Bind or
            // SendRequest connects again, taking a pooled connection if one is idle. The
            // framework's disposed connection instead throws ObjectDisposedException on further
            // use.
            _ldap = null;
            _bound = false;
        }

        private string IdleKey
        {
            get { return _identifier.Servers[0] + ":" + _identifier.PortNumber + (SessionOptions.SecureSocketLayer ? "/ssl" : ""); }
        }

        private void Connect()
        {
            if (_ldap != null && _ldap.Connected)
            {
                return;
            }

            lock (Idle)
            {
                Stack<Novell.LdapConnection> idle;
                while (Idle.TryGetValue(IdleKey, out idle) && idle.Count > 0)
                {
                    _ldap = idle.Pop();
                    if (_ldap.Connected)
                    {
                        return;
                    }
                }
            }

            _ldap = new Novell.LdapConnection();
            _ldap.SecureSocketLayer = SessionOptions.SecureSocketLayer;
            try
            {
                if (SessionOptions.SecureSocketLayer)
                {
                    // Novell's SSL stream takes no validation callback of its own; Mono's
                    // SslStream then uses the process-wide default TLS settings, so the callback
                    // is put there for the time of the handshake.
                    lock (SslConnectLock)
                    {
                        MonoTlsSettings previous = MonoTlsSettings.DefaultSettings;
                        MonoTlsSettings settings = MonoTlsSettings.CopyDefaultSettings();
                        VerifyServerCertificateCallback verify = SessionOptions.VerifyServerCertificate;
                        settings.RemoteCertificateValidationCallback = (host, certificate, chain, errors) =>
                            verify != null ? verify(this, new X509Certificate2(certificate.GetRawCertData())) : errors == MonoSslPolicyErrors.None;
                        MonoTlsSettings.DefaultSettings = settings;
                        try
                        {
                            _ldap.Connect(_identifier.Servers[0], _identifier.PortNumber);
                        }
                        finally
                        {
                            MonoTlsSettings.DefaultSettings = previous;
                        }
                    }
                }
                else
                {
                    _ldap.Connect(_identifier.Servers[0], _identifier.PortNumber);
                }
            }
            catch (Exception ex)
            {
                _ldap = null;
                throw new LdapException(81, "The LDAP server is unavailable. " + ex.Message, null);
            }
        }

        private void Search(SearchRequest request, SearchResponse response, Novell.LdapSearchConstraints cons)
        {
            string[] attributes = null;
            if (request.Attributes.Count > 0)
            {
                attributes = new string[request.Attributes.Count];
                request.Attributes.CopyTo(attributes, 0);
            }
            string filter = request.Filter;
            if (!string.IsNullOrEmpty(filter) && !filter.StartsWith("("))
            {
                filter = "(" + filter + ")";
            }

            Novell.LdapSearchResults results = _ldap.Search(request.DistinguishedName, (int)request.Scope, filter, attributes, false, cons);
            var entries = new List<SearchResultEntry>();
            while (results.hasMore())
            {
                Novell.LdapEntry entry;
                try
                {
                    entry = results.next();
                }
                catch (Novell.LdapReferralException)
                {
                    // Continuation references are not followed.
                    continue;
                }
                entries.Add(new SearchResultEntry(entry));
            }
            // Only entries reach the response here; the framework also returns continuation
            // references in SearchResponse.References, a property this stub does not have.
            response.Entries = new SearchResultEntryCollection(entries);

            Novell.LdapControl[] controls = results.ResponseControls;
            if (controls != null)
            {
                response.Controls = new DirectoryControl[controls.Length];
                for (int i = 0; i < controls.Length; i++)
                {
                    byte[] value = ToBytes(controls[i].getValue());
                    response.Controls[i] = controls[i].ID == PageResultRequestControl.Oid
                        ? new PageResultResponseControl(value, controls[i].Critical)
                        : new DirectoryControl(controls[i].ID, value, controls[i].Critical, true);
                }
            }
        }

        internal static sbyte[] ToSbytes(byte[] value)
        {
            if (value == null)
            {
                return null;
            }
            var result = new sbyte[value.Length];
            Buffer.BlockCopy(value, 0, result, 0, value.Length);
            return result;
        }

        internal static byte[] ToBytes(sbyte[] value)
        {
            if (value == null)
            {
                return null;
            }
            var result = new byte[value.Length];
            Buffer.BlockCopy(value, 0, result, 0, value.Length);
            return result;
        }
    }

    public class DirectoryControl
    {
        private readonly byte[] _value;

        public DirectoryControl(string type, byte[] value, bool isCritical, bool serverSide)
        {
            Type = type;
            _value = value;
            IsCritical = isCritical;
            ServerSide = serverSide;
        }

        public string Type { get; private set; }

        public bool IsCritical { get; set; }

        public bool ServerSide { get; set; }

        public virtual byte[] GetValue()
        {
            return _value;
        }
    }

    public class DirectoryControlCollection : Collection<DirectoryControl>
    {
    }

    /// <summary>
    /// Simple paged results (RFC 2696): value is SEQUENCE { size INTEGER, cookie OCTET STRING }.
    /// </summary>
    public class PageResultRequestControl : DirectoryControl
    {
        internal const string Oid = "1.2.840.113556.1.4.319";

        public PageResultRequestControl(int pageSize) : base(Oid, null, true, true)
        {
            PageSize = pageSize;
            Cookie = new byte[0];
        }

        public int PageSize { get; set; }

        public byte[] Cookie { get; set; }

        public override byte[] GetValue()
        {
            var size = new List<byte>();
            int n = PageSize;
            do
            {
                size.Insert(0, (byte)(n & 0xFF));
                n >>= 8;
            }
            while (n != 0);
            if ((size[0] & 0x80) != 0)
            {
                size.Insert(0, 0);
            }

            var body = new List<byte>();
            body.Add(0x02);
            body.AddRange(BerLength(size.Count));
            body.AddRange(size);
            byte[] cookie = Cookie ?? new byte[0];
            body.Add(0x04);
            body.AddRange(BerLength(cookie.Length));
            body.AddRange(cookie);

            var value = new List<byte>();
            value.Add(0x30);
            value.AddRange(BerLength(body.Count));
            value.AddRange(body);
            return value.ToArray();
        }

        private static byte[] BerLength(int length)
        {
            if (length < 0x80)
            {
                return new[] { (byte)length };
            }
            var bytes = new List<byte>();
            while (length != 0)
            {
                bytes.Insert(0, (byte)(length & 0xFF));
                length >>= 8;
            }
            bytes.Insert(0, (byte)(0x80 | bytes.Count));
            return bytes.ToArray();
        }
    }

    public class PageResultResponseControl : DirectoryControl
    {
        internal PageResultResponseControl(byte[] value, bool critical) : base(PageResultRequestControl.Oid, value, critical, true)
        {
            Cookie = new byte[0];
            if (value == null)
            {
                return;
            }

            int pos = 0;
            ReadHeader(value, ref pos); // SEQUENCE
            int length = ReadHeader(value, ref pos); // INTEGER
            for (int i = 0; i < length; i++)
            {
                TotalCount = (TotalCount << 8) | value[pos + i];
            }
            pos += length;
            length = ReadHeader(value, ref pos); // OCTET STRING
            Cookie = new byte[length];
            Array.Copy(value, pos, Cookie, 0, length);
        }

        public byte[] Cookie { get; private set; }

        public int TotalCount { get; private set; }

        private static int ReadHeader(byte[] value, ref int pos)
        {
            pos++; // tag
            int length = value[pos++];
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | value[pos++];
                }
            }
            return length;
        }
    }

    public class TreeDeleteControl : DirectoryControl
    {
        public TreeDeleteControl() : base("1.2.840.113556.1.4.805", null, true, true)
        {
        }
    }

    /// <summary>
    /// Values are strings or byte arrays. A value read from the server is handed out as a string
    /// when it is valid UTF-8, otherwise as byte[] (as the framework does).
    /// </summary>
    public class DirectoryAttribute : CollectionBase
    {
        private static readonly UTF8Encoding StrictUtf8 = new UTF8Encoding(false, true);
        private bool _fromSearch;

        public DirectoryAttribute()
        {
        }

        public DirectoryAttribute(string name, string value) : this(name, (object)value)
        {
        }

        public DirectoryAttribute(string name, byte[] value) : this(name, (object)value)
        {
        }

        public DirectoryAttribute(string name, params object[] values)
        {
            Name = name;
            AddRange(values);
        }

        internal DirectoryAttribute(Novell.LdapAttribute attribute)
        {
            Name = attribute.Name;
            _fromSearch = true;
            foreach (sbyte[] value in attribute.ByteValueArray)
            {
                List.Add(LdapConnection.ToBytes(value));
            }
        }

        public string Name { get; set; }

        /// <summary>
        /// The indexer is get-only here; the framework's indexer also has a setter.
        /// </summary>
        public object this[int index]
        {
            get
            {
                object value = List[index];
                var bytes = value as byte[];
                if (_fromSearch && bytes != null)
                {
                    try
                    {
                        return StrictUtf8.GetString(bytes);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                return value;
            }
        }

        public int Add(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            return List.Add(value);
        }

        public int Add(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            return List.Add(value);
        }

        public void AddRange(object[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }
            foreach (object value in values)
            {
                if (!(value is string) && !(value is byte[]))
                {
                    throw new ArgumentException("Values must be strings or byte arrays.", nameof(values));
                }
            }
            InnerList.AddRange(values);
        }

        public object[] GetValues(Type valuesType)
        {
            if (valuesType == typeof(byte[]))
            {
                var result = new byte[Count][];
                for (int i = 0; i < Count; i++)
                {
                    var s = List[i] as string;
                    result[i] = s != null ? Encoding.UTF8.GetBytes(s) : (byte[])List[i];
                }
                return result;
            }
            if (valuesType == typeof(string))
            {
                var result = new string[Count];
                for (int i = 0; i < Count; i++)
                {
                    var b = List[i] as byte[];
                    result[i] = b != null ? StrictUtf8.GetString(b) : (string)List[i];
                }
                return result;
            }
            throw new ArgumentException("Only string and byte[] values.", nameof(valuesType));
        }

        internal Novell.LdapAttribute ToNovell()
        {
            var attribute = new Novell.LdapAttribute(Name);
            foreach (object value in List)
            {
                var s = value as string;
                if (s != null)
                {
                    attribute.addValue(LdapConnection.ToSbytes(Encoding.UTF8.GetBytes(s)));
                }
                else
                {
                    attribute.addValue(LdapConnection.ToSbytes((byte[])value));
                }
            }
            return attribute;
        }
    }

    public class DirectoryAttributeModification : DirectoryAttribute
    {
        public DirectoryAttributeOperation Operation { get; set; } = DirectoryAttributeOperation.Replace;
    }

    public class DirectoryAttributeCollection : Collection<DirectoryAttribute>
    {
    }

    public class DirectoryAttributeModificationCollection : Collection<DirectoryAttributeModification>
    {
    }

    /// <summary>
    /// The attributes of one entry, looked up by name regardless of case; a missing name gives
    /// null.
    /// </summary>
    public class SearchResultAttributeCollection
    {
        private readonly Dictionary<string, DirectoryAttribute> _attributes = new Dictionary<string, DirectoryAttribute>(StringComparer.OrdinalIgnoreCase);

        internal SearchResultAttributeCollection(Novell.LdapAttributeSet set)
        {
            foreach (Novell.LdapAttribute attribute in set)
            {
                _attributes[attribute.Name] = new DirectoryAttribute(attribute);
            }
        }

        public DirectoryAttribute this[string attributeName]
        {
            get
            {
                DirectoryAttribute attribute;
                _attributes.TryGetValue(attributeName, out attribute);
                return attribute;
            }
        }

        public int Count
        {
            get { return _attributes.Count; }
        }

        public ICollection AttributeNames
        {
            get { return _attributes.Keys; }
        }

        public ICollection Values
        {
            get { return _attributes.Values; }
        }

        public bool Contains(string attributeName)
        {
            return _attributes.ContainsKey(attributeName);
        }
    }

    public class SearchResultEntry
    {
        internal SearchResultEntry(Novell.LdapEntry entry)
        {
            DistinguishedName = entry.DN;
            Attributes = new SearchResultAttributeCollection(entry.getAttributeSet());
        }

        public string DistinguishedName { get; private set; }

        public SearchResultAttributeCollection Attributes { get; private set; }
    }

    public class SearchResultEntryCollection : ReadOnlyCollectionBase
    {
        internal SearchResultEntryCollection(List<SearchResultEntry> entries)
        {
            InnerList.AddRange(entries);
        }

        public SearchResultEntry this[int index]
        {
            get { return (SearchResultEntry)InnerList[index]; }
        }
    }

    public abstract class DirectoryRequest
    {
        public DirectoryControlCollection Controls { get; } = new DirectoryControlCollection();
    }

    public class SearchRequest : DirectoryRequest
    {
        public SearchRequest(string distinguishedName, string ldapFilter, SearchScope searchScope, params string[] attributeList)
        {
            DistinguishedName = distinguishedName;
            Filter = ldapFilter;
            Scope = searchScope;
            if (attributeList != null)
            {
                Attributes.AddRange(attributeList);
            }
        }

        public string DistinguishedName { get; set; }

        public string Filter { get; set; }

        public SearchScope Scope { get; set; }

        public StringCollection Attributes { get; } = new StringCollection();
    }

    public class AddRequest : DirectoryRequest
    {
        public AddRequest(string distinguishedName, params DirectoryAttribute[] attributes)
        {
            DistinguishedName = distinguishedName;
            if (attributes != null)
            {
                foreach (DirectoryAttribute attribute in attributes)
                {
                    Attributes.Add(attribute);
                }
            }
        }

        public string DistinguishedName { get; set; }

        public DirectoryAttributeCollection Attributes { get; } = new DirectoryAttributeCollection();
    }

    public class ModifyRequest : DirectoryRequest
    {
        public ModifyRequest(string distinguishedName, params DirectoryAttributeModification[] modifications)
        {
            DistinguishedName = distinguishedName;
            if (modifications != null)
            {
                foreach (DirectoryAttributeModification modification in modifications)
                {
                    Modifications.Add(modification);
                }
            }
        }

        public string DistinguishedName { get; set; }

        public DirectoryAttributeModificationCollection Modifications { get; } = new DirectoryAttributeModificationCollection();
    }

    public class DeleteRequest : DirectoryRequest
    {
        public DeleteRequest(string distinguishedName)
        {
            DistinguishedName = distinguishedName;
        }

        public string DistinguishedName { get; set; }
    }

    public class ModifyDNRequest : DirectoryRequest
    {
        public ModifyDNRequest(string distinguishedName, string newParentDistinguishedName, string newName)
        {
            DistinguishedName = distinguishedName;
            NewParentDistinguishedName = newParentDistinguishedName;
            NewName = newName;
        }

        public string DistinguishedName { get; set; }

        public string NewParentDistinguishedName { get; set; }

        public string NewName { get; set; }

        public bool DeleteOldRdn { get; set; } = true;
    }

    public abstract class DirectoryResponse
    {
        public ResultCode ResultCode { get; internal set; }

        public string ErrorMessage { get; internal set; }

        public string MatchedDN { get; internal set; }

        public DirectoryControl[] Controls { get; internal set; } = new DirectoryControl[0];
    }

    public class SearchResponse : DirectoryResponse
    {
        internal SearchResponse()
        {
        }

        public SearchResultEntryCollection Entries { get; internal set; } = new SearchResultEntryCollection(new List<SearchResultEntry>());
    }

    public class AddResponse : DirectoryResponse
    {
        internal AddResponse()
        {
        }
    }

    public class ModifyResponse : DirectoryResponse
    {
        internal ModifyResponse()
        {
        }
    }

    public class DeleteResponse : DirectoryResponse
    {
        internal DeleteResponse()
        {
        }
    }

    public class ModifyDNResponse : DirectoryResponse
    {
        internal ModifyDNResponse()
        {
        }
    }
}
