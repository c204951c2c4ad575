/*
 * Writes every entry under the directory suffix to a stream as a plain text dump, rebuilds the
 * directory from such a dump, or wipes it. Backup writes a commented version header, then one
 * record per entry: a "dn:" line, one "name: value" line per attribute value, and a blank line.
 * Entries go out shortest DN first, so parents come before children, which Restore needs because
 * it adds each record in file order. Line breaks inside values are swapped for the tag strings in
 * the fields on the way out and back on the way in. Restore only sends adds, so an entry that
 * already exists makes its add fail; EmptyDirectory clears the tree.
 */
namespace Cognex.NetworkServer.LDAP.Client {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.DirectoryServices.Protocols;
    using Cognex.NetworkServer.ServiceBase;
    using Cognex.NetworkServer.ServiceBase.Internal;
    using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

    public class BackupManager : ManagerBase {
        public void Backup(Stream target, string version) {
            using (var conn = LDAPConnectionFactory.GetRootConnection()) {
                // Searches the whole subtree of the suffix, base entry included, with
                // objectClass=* so every entry matches. Ordering by DN length puts a parent before
                // its children, because a child's DN is the parent's DN plus one more RDN:
                // "ou=DeviceDirectory,<suffix>" comes before
                // "ou=Line1,ou=DeviceDirectory,<suffix>".
                IOrderedEnumerable<SearchResultEntry> orderedEntries = ((SearchResponse)conn.Connection.SendRequest(new SearchRequest(conn.Suffix, "objectClass=*", SearchScope.Subtree))).Entries.Cast<SearchResultEntry>().OrderBy(y => y.DistinguishedName.Length);
                // Disposing the writer also flushes and closes the caller's target stream.
                using (var writer = new StreamWriter(target)) {
                    // The header starts with '#', so Restore skips it as a comment. The blank line
                    // after it ends a record with no dn, which Restore also skips; the version is
                    // not read back.
                    writer.WriteLine("# Version: {0}", version);
                    writer.WriteLine();
                    // first we backup the general structure
                    foreach (var entry in orderedEntries) {
                        writer.WriteLine("dn: {0}", entry.DistinguishedName);
                        foreach (DirectoryAttribute key in entry.Attributes.Values) {
                            var vals = GetAttributeValues(key);
                            if(vals != null) {
                                foreach (var val in vals) {
                                    // A value whose text is "System.Byte[]" is treated as binary,
                                    // and the Base64 of the attribute's first byte value is
                                    // written in its place.
                                    if(!val.Equals("System.Byte[]")) { // This is an image need to convert to base64.
                                        // CRLF is replaced before LF; the other order would turn
                                        // "\r\n" into "\r<newline/>". Keeping each value on one
                                        // line is what lets Restore read exactly one attribute
                                        // value per line.
                                        var value = val.Replace(_crlf, _crlfReplacement).Replace(_newline, _newLineReplacement);
                                        writer.WriteLine("{0}: {1}", key.Name, value);
                                    } else {
                                        var bytevalue = Convert.ToBase64String(GetAttributeFirstValueByteArray(key));
                                        writer.WriteLine("{0}: {1}", key.Name, bytevalue);
                                    }
                                }
                            }
                        }
                        // The blank line closes the record; Restore reads lines up to the next
                        // empty one as one entry.
                        writer.WriteLine();
                    }
                }
            }
        }

        /// <summary>
        /// Tries a single tree delete of the suffix first. If the server rejects it, each entry is
        /// deleted individually instead, including the suffix itself. If that fallback search
        /// finds no suffix, the directory is already empty; any other failure of it is thrown.
        /// </summary>
        public void EmptyDirectory() {
            using (var conn = LDAPConnectionFactory.GetRootConnection()) {
                try {
                    var deleteRequest = new DeleteRequest(conn.Suffix);
                    deleteRequest.Controls.Add(new TreeDeleteControl());
                    conn.Connection.SendRequest(deleteRequest);
                } catch (Exception ex) {
                    SearchResponse searchResponse;
                    try {
                        // The "*" attribute list asks for all user attributes, though only the DNs
                        // are used below.
                        var searchRequest = new SearchRequest(conn.Suffix, "objectClass=*", SearchScope.Subtree, new string[] { "*" });
                        searchResponse = (SearchResponse)conn.Connection.SendRequest(searchRequest);
                    } catch(DirectoryOperationException ex2) when (ex2.Response.ResultCode == ResultCode.NoSuchObject) {
                        return;
                    }
                    if(searchResponse == null)
                        return;

                    // We build the delete backwards until we get something that is a not a valid response. That is the
                    // Entries are sorted by the shortest to the longest and by processing them backwards we should
                    // get rid of the children first then the parents.
                    foreach (var entry in searchResponse.Entries.Cast<SearchResultEntry>().OrderByDescending(y => y.DistinguishedName.Length)) {
                        // Any failed delete here throws out of the method, leaving the entries not
                        // yet reached in place.
                        conn.Connection.SendRequest(new DeleteRequest(entry.DistinguishedName));
                    }
                }
            }
        }

        /// <summary>
        /// Reads the dump record by record and sends one AddRequest for each record that has a dn,
        /// in file order, so parents must appear before children as Backup writes them. A failed
        /// add throws and stops the restore, and the records before it stay added.
        /// </summary>
        public void Restore(Stream source) {
            using (var conn = LDAPConnectionFactory.GetRootConnection()) {
                using (var reader = new StreamReader(source)) {
                    while (!reader.EndOfStream) {
                        string line = reader.ReadLine();
                        string dn = string.Empty;
                        // vals collects all values per attribute name, so a name repeated on
                        // several lines becomes one multi-valued attribute.
                        Dictionary<string, List<string>> vals = new Dictionary<string, List<string>>();
                        while (string.IsNullOrEmpty(line) == false) {
                            if (!line.TrimStart().StartsWith("#")) {
                                // A split count of 2 cuts only at the first colon, so
                                // "description: a:b" yields "description" and " a:b". A
                                // non-comment line with no colon leaves a single element, and
                                // reading index 1 then throws.
                                string[] assignment = line.Split(_delim, 2);
                                // The dn key is matched exactly, in lower case.
                                if ("dn".Equals(assignment[0])) {
                                    dn = assignment[1].TrimStart();
                                } else {
                                    List<string> existing;
                                    if (vals.TryGetValue(assignment[0], out existing) == false) {
                                        existing = new List<string>();
                                        vals.Add(assignment[0], existing);
                                    }
                                    // Tags are turned back into line breaks. Trim then drops the
                                    // space written after the colon, along with any other
                                    // whitespace at either end of the value.
                                    existing.Add(assignment[1].Replace(_newLineReplacement,_newline).Replace(_crlfReplacement,_crlf).Trim());
                                }
                            }
                            line = reader.ReadLine();
                        }
                        // Records without a dn line, such as the version header, are dropped.
                        if (string.IsNullOrEmpty(dn) == false) {
                            List<DirectoryAttribute> list = new List<DirectoryAttribute>();
                            foreach (var kvp in vals) {
                                // Only the product image attribute is Base64-decoded, and only its
                                // first value is kept; every other attribute is restored as
                                // strings.
                                if (kvp.Key.Equals(ProductImageAttribute)) {
                                    var value = Convert.FromBase64String(kvp.Value[0]);
                                    list.Add(new DirectoryAttribute(kvp.Key, value));
                                } else  {
                                    list.Add(new DirectoryAttribute(kvp.Key, kvp.Value.ToArray<object>()));
                                }
                            }
                            var add = new AddRequest(dn, list.ToArray());
                            conn.Connection.SendRequest(add);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Used with a split count of 2 in Restore, so only the first colon separates name from
        /// value.
        /// </summary>
        private readonly char[] _delim = new char[] { ':' };
        private const string _crlf = "\r\n";
        private const string _crlfReplacement = "<crlf/>";
        private const string _newline = "\n";
        private const string _newLineReplacement = "<newline/>";
    }
}
