using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Cognex.NetworkServer.ControlService.Application;

namespace Cognex.NetworkServer.Manager {
  // No GetPropertyXXX()/SaveProperty() member functions.
  public class CertificateDataCtrl : RootDataCtrl {
    /// <summary>
    /// Values substituted into the openssl config templates.
    /// </summary>
    public class SSLConfig {
      public string AltNames;
      public string Company;
      public string Country;
      public string Server;
      public string Site;
      public string State;
    }

    #region Static constructor/init

    private const string CACertTemplateResourceName = "ssl.ca.conf.template";
    private const string ServerCertTemplateResourceName = "ssl.conf.template";

    public const string Cognex = "Cognex";
    public const string CNS = "Cognex Network Server";

    private const string SSLFolder = "ssl";
    private const string BackupFolder = "backup";

    private const string CACertFile = "cacert.pem";
    private const string CAKeyFile = "cakey.pem";
    private const string CACertCerFile = "cacert.cer";
    private const string ServerCertCerFile = "servercert.cer";

    private const string ServerCertFile = "servercert.pem";
    private const string ServerKeyFile = "serverkey.pem";
    private const string ServerCertp12File = "servercert.p12";

    private const string CAInstallerExe = "Cognex Certificate Authority Installer";

    // To co-exist with X509 enrollment certificates, .p12 files used by
    // IIS Admin and the storage folder is ssl, NOT pki.

    private const string DefaultCACertPemToCer =
      // ReSharper disable once StringLiteralTypo
      @"x509 -in certs/cacert.pem -outform der -out certs/cacert.cer";

    private const string DefaultServerCertPemToCer =
      @"x509 -in certs/servercert.pem -outform der -out certs/servercert.cer";

    private const string ServerCertToP12 =
      @"pkcs12 -export -nodes -in {0} -inkey {1} -certfile {2} -name ""Cognex Network Server Certificate""" +
      " -out servercert.p12 -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1";

    /// <summary>
    /// Files copied by BackupCerts, in this order.
    /// </summary>
    private readonly List<string> _certsToCopy = new List<string> {
      CACertFile,
      CAKeyFile,
      CACertCerFile,
      ServerCertFile,
      ServerCertp12File,
      ServerKeyFile,
      ServerCertCerFile
    };

    private static readonly string SSLCountry;
    private static readonly string SSLOrganization;
    private static readonly string SSLSite;
    private static readonly string SSLState;
    private static readonly string SSLServer;
    private static readonly string SSLAltNames;

    private const string Issuer = "Cognex Site Authority";

    static CertificateDataCtrl() {
      SSLCountry = "@Country";
      SSLOrganization = "@Company";
      SSLSite = "@Site";
      SSLState = "@State";
      SSLServer = "@Server";
      SSLAltNames = "@AltNames";

      // Registers the factory so RootDataCtrl can create this controller by type.
      RegisterDataCtrl(typeof(CertificateDataCtrl), Create);
    }

    /// <summary>
    /// Empty on purpose. Calling it forces the static constructor and thus the registration.
    /// </summary>
    public static void Init() {
    }

    private static RootDataCtrl Create() {
      return new CertificateDataCtrl();
    }

    public static void RenameCAInstaller(string serverName) {
      var files = Directory.GetFiles(Environment.CurrentDirectory, CAInstallerExe + "*");
      if (files.Length == 0) {
        return;
      }

      try {
        // The server name is stored hex-encoded after an underscore in the installer's file name.
        // GetServerFromCAInstaller takes the text after the last underscore and decodes it back.
        var suffix = "_" + HexStringHelper.ConvertStringToHex(serverName);
        File.Move(files[0],
          Path.Combine(Path.GetDirectoryName(files[0]), CAInstallerExe + suffix + ".exe"));
        // Only the first match is renamed. After a successful move the source no longer exists.
        File.Delete(files[0]);
      } catch (Exception e) {
        EventLog.WriteEntry(
          _evtLogSource,
          $"Exception {nameof(RenameCAInstaller)}\n{e}",
          EventLogEntryType.Error);
      }
    }

    public static string GetServerFromCAInstaller(Assembly asm) {
      try {
        var name = Path.GetFileNameWithoutExtension(asm.Location);
        var split = name.LastIndexOf("_");
        // A file name with no underscore gives an empty string. Decode errors also give an empty
        // string, through the catch below.
        return split > -1 ? HexStringHelper.ConvertHexToString(name.Substring(split + 1)) : string.Empty;
      } catch {
        return string.Empty;
      }
    }

    public static string GetSubjectAlternativeNames(List<string> hostnames, List<string> ips) {
      var sb = new StringBuilder();
      if (hostnames != null) {
        var cnt = 1;
        foreach (var h in hostnames) {
          sb.AppendLine($"DNS.{cnt++} = {h}");
          if (!h.Contains(".")) {
            continue;
          }

          // For a dotted host name, also add its first label as a DNS entry if the list doesn't
          // already hold it, so the short name validates too. For ["srv.corp.local"] this gives
          // DNS.1 = srv.corp.local and DNS.2 = srv. The label is lowercased but the lookup is
          // case-sensitive, so "SRV" in the list does not stop "srv" being added.
          var hostname = h.ToLowerInvariant().Split('.').FirstOrDefault();
          if (!hostnames.Contains(hostname)) {
            sb.AppendLine($"DNS.{cnt++} = {hostname}");
          }
        }
      }

      if (ips != null) {
        var j = 1;
        // IP entries keep their own counter starting at 1, separate from the DNS counter, so both
        // DNS.1 and IP.1 can appear in the same block.
        ips.ForEach(ip => sb.AppendLine($"IP.{j++} = {ip}"));
      }

      return sb.ToString();
    }

    public static List<string> GetCertificateSANs(X509Certificate2 cert) {
      if (cert == null) {
        return new List<string>();
      }

      var sans = new List<string>();
      var e = cert.Extensions.GetEnumerator();
      while (e.MoveNext()) {
        var ext = e.Current;
        var asnEncodedData = new AsnEncodedData(ext.Oid, ext.RawData);
        if (asnEncodedData.Oid.Value.Equals("2.5.29.17")) {
          var all = asnEncodedData.Format(true)
            .Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
          sans.AddRange(all);
        }
      }

      return sans;
    }

    #endregion

    #region Server certs

    /// <summary>
    /// True only when the ssl folder holds the CA cert, server cert and server key. The .cer and
    /// .p12 files are not checked.
    /// </summary>
    public bool CertificatesFound(string rootFolder) {
      var certificatesFound = false;
      var sslPath = Path.Combine(rootFolder, SSLFolder);
      if (Directory.Exists(sslPath)) {
        certificatesFound = File.Exists(Path.Combine(sslPath, CACertFile)) &&
                            File.Exists(Path.Combine(sslPath, ServerCertFile)) &&
                            File.Exists(Path.Combine(sslPath, ServerKeyFile));
      }

      return certificatesFound;
    }


    public static string CAPath(string rootFolder, string folder = SSLFolder) {
      return Path.Combine(Path.Combine(rootFolder, folder), CACertFile);
    }

    public static string CAKeyPath(string rootFolder, string folder = SSLFolder) {
      return Path.Combine(Path.Combine(rootFolder, folder), CAKeyFile);
    }

    public static string CACerPath(string rootFolder, string folder = SSLFolder) {
      return Path.Combine(Path.Combine(rootFolder, folder), CACertCerFile);
    }

    public static string ServerCertPath(string rootFolder, string folder = SSLFolder) {
      return Path.Combine(Path.Combine(rootFolder, folder), ServerCertFile);
    }

    public static string ServerKeyPath(string rootFolder, string folder = SSLFolder) {
      return Path.Combine(Path.Combine(rootFolder, folder), ServerKeyFile);
    }

    public static string ServerCerCertPath(string rootFolder, string folder = SSLFolder) {
      return Path.Combine(Path.Combine(rootFolder, folder), ServerCertCerFile);
    }

    public static string ServerP12Path(string rootFolder, string folder = SSLFolder) {
      return Path.Combine(Path.Combine(rootFolder, folder), ServerCertp12File);
    }

    public static string StorageFolder(string rootFolder, string folder = SSLFolder) {
      return Path.Combine(rootFolder, folder);
    }

    public void ConfigureDefaultCertificates(string rootFolder, SSLConfig sslconfig, string caTemplate,
      string serverCertTemplate) {
      var sslFolder = Path.Combine(rootFolder, "sslworking");

      // Delete old certs by deleting the ssl folder.
      if (Directory.Exists(Path.Combine(rootFolder, SSLFolder))) {
        Directory.Delete(Path.Combine(rootFolder, SSLFolder), true);
      }

      Directory.CreateDirectory(sslFolder);
      try {
        SetupSSLFolders(sslFolder);
        CreateCA(sslFolder, sslconfig, caTemplate);

        // Files are only moved into ssl after the server cert is signed. On failure this throws
        // instead, and the finally block still removes the working folder.
        if (CreateServerKeyAndCert(sslFolder, sslconfig, serverCertTemplate)) {
          CreateDefaultCER(sslFolder);
          // The storage folder must be recreated here because it was deleted above.
          Directory.CreateDirectory(StorageFolder(rootFolder));
          File.Move(Path.Combine(Path.Combine(sslFolder, "certs"), CACertCerFile),
            CACerPath(rootFolder));
          File.Move(Path.Combine(Path.Combine(sslFolder, "keys"), CAKeyFile),
            CAKeyPath(rootFolder));
          File.Move(Path.Combine(Path.Combine(sslFolder, "certs"), CACertFile),
            CAPath(rootFolder));
          File.Move(Path.Combine(Path.Combine(sslFolder, "certs"), ServerCertFile),
            ServerCertPath(rootFolder));
          File.Move(Path.Combine(Path.Combine(sslFolder, "certs"), ServerCertp12File),
            ServerP12Path(rootFolder));
          File.Move(Path.Combine(Path.Combine(sslFolder, "keys"), ServerKeyFile),
            ServerKeyPath(rootFolder));
          File.Move(Path.Combine(Path.Combine(sslFolder, "certs"), ServerCertCerFile),
            ServerCerCertPath(rootFolder));
        } else {
          throw new ApplicationException("Failure to create server certificates.");
        }
      } finally {
        Directory.Delete(sslFolder, true);
      }
    }

    /// <summary>
    /// Fixed subject fields. Only the server name and alternative names vary.
    /// </summary>
    public static SSLConfig CreateSslConfig(string server, string altNames) {
      return new SSLConfig {
        Company = Cognex,
        Country = "US",
        State = "MA",
        Site = "In-Sight",
        Server = server,
        AltNames = altNames
      };
    }

    public void MoveSSLCert(string rootFolder, string fromFolder, string serverfolder, bool moveCA) {
      var path = StorageFolder(rootFolder);
      if (moveCA && Directory.Exists(path)) {
        Directory.Delete(path, true);
      }

      // CA files always go to the default ssl folder. Only the server files honour serverfolder.
      if (moveCA) {
        Directory.CreateDirectory(StorageFolder(rootFolder));
        File.Move(Path.Combine(fromFolder, @"certs\" + CACertCerFile), CACerPath(rootFolder));
        File.Move(Path.Combine(fromFolder, @"keys\" + CAKeyFile), CAKeyPath(rootFolder));
        File.Move(Path.Combine(fromFolder, @"certs\" + CACertFile), CAPath(rootFolder));
      }

      Directory.CreateDirectory(StorageFolder(rootFolder, serverfolder));
      // Each target is deleted before its move because File.Move throws when the destination
      // already exists. Deleting a missing file does not throw.
      File.Delete(ServerCertPath(rootFolder, serverfolder));
      File.Move(Path.Combine(fromFolder, @"certs\" + ServerCertFile), ServerCertPath(rootFolder, serverfolder));
      File.Delete(ServerP12Path(rootFolder, serverfolder));
      File.Move(Path.Combine(fromFolder, @"certs\" + ServerCertp12File), ServerP12Path(rootFolder, serverfolder));
      File.Delete(ServerKeyPath(rootFolder, serverfolder));
      File.Move(Path.Combine(fromFolder, @"keys\" + ServerKeyFile), ServerKeyPath(rootFolder, serverfolder));
      File.Delete(ServerCerCertPath(rootFolder, serverfolder));
      File.Move(Path.Combine(fromFolder, @"certs\" + ServerCertCerFile), ServerCerCertPath(rootFolder, serverfolder));
    }

    public void BackupCerts(string rootFolder) {
      var sslfolder = Path.Combine(rootFolder, SSLFolder);
      if (!Directory.Exists(sslfolder)) {
        return;
      }

      // Each backup goes in its own UTC-timestamped folder, for example backup\2024-03-05_142233.
      var backup = Path.Combine(rootFolder, BackupFolder, DateTime.UtcNow.ToString("yyyy-MM-dd_HHmmss"));
      if (!Directory.Exists(backup)) {
        Directory.CreateDirectory(backup);
      }

      foreach (var cert in _certsToCopy) {
        var fullFile = Path.Combine(sslfolder, cert);
        // If the file is not directly in ssl, check each immediate subfolder and take the first
        // hit. Deeper levels are not searched.
        if (!File.Exists(fullFile)) {
          // Search until found?
          var folders = Directory.GetDirectories(sslfolder);
          foreach (var f in folders) {
            fullFile = Path.Combine(f, cert);
            if (File.Exists(fullFile)) {
              break;
            }
          }
        }

        var backupfile = Path.Combine(backup, cert);
        // An existing backup file is never overwritten, and missing source files are skipped
        // silently.
        if (File.Exists(fullFile) && !File.Exists(backupfile)) {
          File.Copy(fullFile, backupfile);
        }
      }
    }

    // See InstallServerCert for the actually installation.
    private void SetupSSLFolders(string sslFolder) {
      // Any leftover working folder is wiped so a stale database.txt or serial.txt can't carry
      // over.
      if (Directory.Exists(sslFolder)) {
        Directory.Delete(sslFolder, true);
      }

      Directory.CreateDirectory(sslFolder);
      Directory.CreateDirectory(Path.Combine(sslFolder, "certs"));
      Directory.CreateDirectory(Path.Combine(sslFolder, "keys"));

      // Reqsigns folder required if CA signs certs via openssl.
      Directory.CreateDirectory(Path.Combine(sslFolder, "requests"));

      // When signing certificates, Openssl requires a database and serial files,
      // This is generated at config time instead of being part of the installer
      // For these files so that each Network Server Config has unique serial
      // numbers.
      File.WriteAllText(Path.Combine(sslFolder, "database.txt"), string.Empty);

      var rnd = new Random();
      // 16 random bytes become 32 hex characters with no separators, the form openssl reads from
      // serial.txt. This stays under the 20-octet limit.
      var serial = new byte[16]; // Serial numbers must be a maximum of 20 octets.
      rnd.NextBytes(serial);
      // To avoid writing hyphens between each hex character, replace them with
      // empty strings after converting to a streamish string of Hex bytes.
      var serialStr = BitConverter.ToString(serial);
      serialStr = serialStr.Replace("-", "");
      File.WriteAllText(Path.Combine(sslFolder, "serial.txt"), serialStr);
    }

    private void CreateCA(string sslFolder, SSLConfig sslconfig, string caTemplate) {
      var configFile = Path.Combine(sslFolder, "openssl.ca.conf");
      var config = ConfigureSSL(sslconfig, caTemplate);
      using (var sw = new StreamWriter(configFile)) {
        sw.Write(config);
        sw.Flush();
      }

      // Validity always ends at 1 Jan 2037 no matmatter when the CA is made. Built during 2025,
      // for example, the CA lives about 4300 days.
      var numberOfDaysTillExpirationDate = (DateTime.Parse("1-1-2037") - DateTime.Now).Days;
      var arguments = $"req -new -nodes -x509 -sha256 -extensions v3_ca " +
                      $"-keyout keys/cakey.pem -out certs/cacert.pem " +
                      $"-config openssl.ca.conf -days {numberOfDaysTillExpirationDate.ToString()}";
      // The openssl arguments use relative paths (keys/, certs/, openssl.ca.conf), so the working
      // directory must be the folder SetupSSLFolders prepared.
      var psi = new ProcessStartInfo(Path.Combine(OpenLDAPInstallFolder, "openssl.exe"), arguments) {
        WorkingDirectory = sslFolder
      };

      string output, errput;
      if (!RunProcess(psi, out output, out errput)) {
        EventLog.WriteEntry(_evtLogSource,
          "CreateCA error" + "\noutput: " + output + "\nerror: " + errput,
          EventLogEntryType.Error);
        throw new ApplicationException("Failure to create CA");
      }
    }

    private string ConfigureSSL(SSLConfig config, string template) {
      // A null template yields an empty config file. openssl then fails, and that failure is
      // reported by the caller.
      if (template == null) {
        EventLog.WriteEntry(EvtLogSource, "SSL Certificate Template is null.", EventLogEntryType.Error);
        return string.Empty;
      }

      // Each @-placeholder in the template is replaced by its SSLConfig value. A null value here
      // makes that Replace throw.
      return template.Replace(SSLCountry, config.Country)
        .Replace(SSLOrganization, config.Company)
        .Replace(SSLSite, config.Site)
        .Replace(SSLState, config.State)
        .Replace(SSLServer, config.Server)
        .Replace(SSLAltNames, config.AltNames);
    }

    /* Move Server certificate and keys into the local appdir/ssl */
    public bool CreateServerKeyFromCA(string rootFolder, string caKeyPath, string caCertPath,
      SSLConfig sslconfig, string customDestFolder, bool moveCA, string serverCertTemplate) {
      // Only .pem inputs are accepted, because they are copied straight into the PEM locations
      // openssl reads.
      if ((Path.GetExtension(caKeyPath) != ".pem") || (Path.GetExtension(caCertPath) != ".pem")) {
        throw new ArgumentException();
      }

      var workingfolder = Path.Combine(rootFolder, "sslworking");
      SetupSSLFolders(workingfolder);

      var capem = Path.Combine(workingfolder, @"keys\cakey.pem");
      var capempath = Path.Combine(workingfolder, @"certs\cacert.pem");

      // The supplied CA is copied to where CreateCA would have written it, so signing works the
      // same as with a freshly made CA.
      File.Copy(caKeyPath, capem);
      File.Copy(caCertPath, capempath);

      var success = CreateServerKeyAndCert(workingfolder, sslconfig, serverCertTemplate);
      if (success) {
        CreateDefaultCER(workingfolder);
        MoveSSLCert(rootFolder, workingfolder,
          string.IsNullOrWhiteSpace(customDestFolder) ? SSLFolder : customDestFolder, moveCA);
      }

      // The working folder is removed whether or not signing succeeded. An exception above skips
      // this, leaving the folder behind for SetupSSLFolders to clear next time.
      Directory.Delete(workingfolder, true);

      return success;
    }

    public bool CreateServerKeyAndCert(string workingFolder, SSLConfig sslconfig, string serverCertTemplate) {
      var config = ConfigureSSL(sslconfig, serverCertTemplate);

      var configFile = Path.Combine(workingFolder, "openssl.conf");
      using (var sw = new StreamWriter(configFile)) {
        sw.Write(config);
        sw.Flush();
      }

      var psi = new ProcessStartInfo(Path.Combine(OpenLDAPInstallFolder, "openssl.exe"),
        @"req -new -nodes -extensions v3_req -keyout keys/serverkey.pem -out requests/serverreq.csr -config openssl.conf") {
        WorkingDirectory = workingFolder
      };

      string output, errput;
      if (!RunProcess(psi, out output, out errput)) {
        EventLog.WriteEntry(_evtLogSource,
          "CreateServerKeyAndCert error" + "\noutput: " + output + "\nerror: " + errput,
          EventLogEntryType.Error);
        return false;
      }

      psi.Arguments = "ca -extensions v3_req -config openssl.conf -out certs/servercert.pem " +
                      "-in requests/serverreq.csr";

      psi.RedirectStandardInput = true;
      using (var proc = Process.Start(psi)) {
        // "openssl ca" asks twice, once to sign and once to commit the database entry. Both
        // answers are written before waiting, and without them the process would stall on input.
        proc.StandardInput.WriteLine("y");
        proc.StandardInput.WriteLine("y");

        // Both pipes are read before the wait, as in RunProcess.
        var errorRead = proc.StandardError.ReadToEndAsync();
        using (var stdOut = proc.StandardOutput) {
          output = stdOut.ReadToEnd();
        }

        using (var stdError = proc.StandardError) {
          errput = errorRead.Result;
        }

        proc.WaitForExit();

        if (proc.ExitCode != 0) {
          EventLog.WriteEntry(_evtLogSource,
            "CreateServerKeyAndCert error" + "\noutput: " + output + "\nerror: " + errput,
            EventLogEntryType.Error);
          return false;
        }
        return true;
      }
    }

    // Illogically, OpenSSL makes the merge CAKey/Cert file but not CA key files.
    public bool GetKeyFromCert(string certFile, string destKeyFile) {
      const string keyStart = @"-----BEGIN PRIVATE KEY-----";
      const string keyEnd = @"-----END PRIVATE KEY-----";

      var allText = File.ReadAllText(certFile);
      var posStart = allText.IndexOf(keyStart, StringComparison.Ordinal);
      if (posStart < 0) {
        return false;
      }

      // The end marker is searched for only after the start. If it is missing, IndexOf returns -1
      // and the length goes negative.
      var keyLen = allText.IndexOf(keyEnd, posStart, StringComparison.Ordinal) - posStart;
      if (keyLen < 0) {
        return false;
      }

      // Include the end marker itself so the written block is a complete PEM section.
      keyLen += keyEnd.Length;
      var key = allText.Substring(posStart, keyLen);

      using (var sw = new StreamWriter(destKeyFile)) {
        sw.Write(key);
        sw.Flush();
      }

      return true;
    }

    public void CreateDefaultCER(string sslFolder) {
      var psi = new ProcessStartInfo(Path.Combine(OpenLDAPInstallFolder, "openssl.exe"), DefaultCACertPemToCer) {
        WorkingDirectory = sslFolder
      };

      string output, errput;
      // Failures in these three steps are only logged. Later steps still run against whatever
      // files exist.
      if (!RunProcess(psi, out output, out errput)) {
        EventLog.WriteEntry(_evtLogSource,
          "Create cacert.cer error" + "\noutput: " + output + "\nerror: " + errput,
          EventLogEntryType.Error);
      }

      psi.Arguments = DefaultServerCertPemToCer;
      if (!RunProcess(psi, out output, out errput)) {
        EventLog.WriteEntry(_evtLogSource,
          "Create servercert.cer error, output: " + output + " error: " + errput,
          EventLogEntryType.Error);
      }

      // The export uses an empty password ("pass:"). InstallServerCert opens the .p12 with
      // string.Empty, so the two must stay in step.
      psi.Arguments = string.Format(ServerCertToP12, "certs/servercert.pem", "keys/serverkey.pem", "certs/cacert.pem");
      if (!RunProcess(psi, out output, out errput)) {
        EventLog.WriteEntry(_evtLogSource,
          "Create servercert.p12 error, output: " + output + " error: " + errput,
          EventLogEntryType.Error);
      }

      // The pkcs12 command writes servercert.p12 to the working folder root because of "-out
      // servercert.p12". Moving it into certs puts it beside the other outputs, which callers pick
      // up from certs. This move throws if the export step failed and no file exists.
      File.Move(Path.Combine(sslFolder, ServerCertp12File), Path.Combine(Path.Combine(sslFolder, "certs"),
        ServerCertp12File));
    }

    public string CreateP12ServerCertFile(string rootFolder, string caPath, string serverCertPath,
      string serverKeyPath) {
      // A trailing separator is trimmed so the working directory and returned path are formed
      // consistently.
      rootFolder = rootFolder.TrimEnd(Path.DirectorySeparatorChar);

      var psi = new ProcessStartInfo(Path.Combine(OpenLDAPInstallFolder, "openssl.exe")) {
        WorkingDirectory = rootFolder,
        Arguments = string.Format(ServerCertToP12, serverCertPath, serverKeyPath, caPath)
      };

      string output, errput;
      if (!RunProcess(psi, out output, out errput)) {
        EventLog.WriteEntry(_evtLogSource,
          "Create servercert.p12 error, output: " + output + " error: " + errput,
          EventLogEntryType.Error);
      }

      // This path is returned even when openssl failed, so the file may not exist.
      return Path.Combine(rootFolder, ServerCertp12File);
    }

    public string GetThumbprint(string certFile) {
      try {
        var cert = new X509Certificate2(certFile);
        return cert.Thumbprint;
      } catch (Exception e) {
        EventLog.WriteEntry(_evtLogSource, $"Error reading thumbprint: {e}", EventLogEntryType.Error);
        return string.Empty;
      }
    }

    public string InstallServerCert(string rootFolder) {
      string thumb = null;
      var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
      try {
        store.Open(OpenFlags.ReadWrite);
        // MachineKeySet and PersistKeySet keep the private key in the machine key store after this
        // object is gone, so the port binding can use it from another account.
        var cert = new X509Certificate2(ServerP12Path(rootFolder), string.Empty,
          X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
        store.Add(cert);
        store.Close();

        // The thumbprint is only set when the add succeeded. On any exception the caller receives
        // null.
        thumb = cert.Thumbprint;
      } catch (Exception e) {
        EventLog.WriteEntry(_evtLogSource, $"Exception while installing server cert\n{e}", EventLogEntryType.Error);
      } finally {
        store.Close();
      }

      return thumb;
    }

    public bool InstallHttpsServerPort(int port, string thumb) {
      // The thumbprint is pasted into a netsh/httpcfg command line, so anything other than hex
      // digits is rejected first. A null thumbprint passes this check.
      if (thumb != null && !thumb.All(Uri.IsHexDigit)) {
        EventLog.WriteEntry(_evtLogSource, "Install cert error\ninvalid certificate hash", EventLogEntryType.Error);
        return false;
      }

      var cmdLineProg = IsVistaOrGreater() ? "netsh" : "httpcfg";

      if (IsVistaOrGreater()) {
        EventLog.WriteEntry(_evtLogSource, "Running Vista or better", EventLogEntryType.Information);
      } else {
        EventLog.WriteEntry(_evtLogSource, "Running XP", EventLogEntryType.Information);
      }

      var arguments = IsVistaOrGreater() ?
        $"http delete sslcert ipport=0.0.0.0:{port}" :
        $"delete  ssl -i 0.0.0.0:{port}";
      var psi = new ProcessStartInfo(cmdLineProg, arguments);

      string output, errput;

      // Fixed application id recorded with the port binding. It stays the same on every install,
      // so each binding carries the same owner id.
      const string appId = "{3B339108-3606-4267-9328-7C466542DB7E}";

      if (IsVistaOrGreater()) {
        cmdLineProg = "netsh";
        arguments = $"http add sslcert ipport=0.0.0.0:{port} certhash={thumb} appid={appId}";
      } else {
        cmdLineProg = "httpcfg";
        arguments = $"set ssl -i 0.0.0.0:{port} -h {thumb} -g \"{appId}\"";
      }

      psi = new ProcessStartInfo(cmdLineProg, arguments);
      if (RunProcess(psi, out output, out errput)) {
        return true;
      }

      EventLog.WriteEntry(_evtLogSource,
        "Install cert error" + "\noutput: " + output + "\nerror: " + errput,
        EventLogEntryType.Error);

      return false;
    }

    public bool UninstallHttpsServerPort(int port) {
      var cmdLineProg = IsVistaOrGreater() ? "netsh" : "httpcfg";

      if (IsVistaOrGreater()) {
        EventLog.WriteEntry(_evtLogSource, "Running Vista or better", EventLogEntryType.Information);
      } else {
        EventLog.WriteEntry(_evtLogSource, "Running XP", EventLogEntryType.Information);
      }

      var arguments = IsVistaOrGreater()
        ? $"http delete sslcert ipport=0.0.0.0:{port}"
        : $"delete  ssl -i 0.0.0.0:{port}";
      var psi = new ProcessStartInfo(cmdLineProg, arguments);
      string output, errput;
      if (RunProcess(psi, out output, out errput)) {
        return true;
      }

      // Failures can be ignored, this is a likely because to delete non-existent cert.
      EventLog.WriteEntry(_evtLogSource,
        "Cert failed to remove or first install" + "\noutput: " + output + "\nerror: " + errput,
        EventLogEntryType.Warning);

      return false;
    }

    public bool InstallCA(string rootFolderOrPath) {
      var path = CAPath(rootFolderOrPath);
      // An argument with an extension is treated as the certificate file itself. Otherwise it is
      // treated as a root folder, and the standard ssl\cacert.pem under it is used.
      if (!string.IsNullOrEmpty(Path.GetExtension(rootFolderOrPath))) {
        path = rootFolderOrPath;
      }

      bool success = false;
      var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
      try {
        store.Open(OpenFlags.ReadWrite);

        var cert = new X509Certificate2(path, string.Empty,
          X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
        store.Add(cert);
        success = true;
      } catch (Exception e) {
        EventLog.WriteEntry(_evtLogSource, $"Exception while installing CA cert\n{e}", EventLogEntryType.Error);
      } finally {
        store.Close();
      }

      return success;
    }

    public static X509Certificate2Collection GetAllCognexCaCertificates() {
      var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
      try {
        store.Open(OpenFlags.ReadOnly);
        return store.Certificates.Find(X509FindType.FindByIssuerName, Issuer, false);
      } catch (Exception e) {
        EventLog.WriteEntry(_evtLogSource, $"Exception in {nameof(GetAllCognexCaCertificates)}\n{e}",
          EventLogEntryType.Error);
      } finally {
        store.Close();
      }

      return null;
    }

    public static X509Certificate2 GetLatestCognexCaCertificate() {
      X509Certificate2 latestCert = null;
      var latestDateTime = DateTime.MinValue;
      var certCollection = GetAllCognexCaCertificates();
      // Picks the certificate with the latest NotBefore, compared in UTC. Returns null when the
      // store holds none issued by Issuer.
      foreach (var cert in certCollection) {
        var issueDateTime = cert.NotBefore.ToUniversalTime();
        if (issueDateTime > latestDateTime) {
          latestDateTime = issueDateTime;
          latestCert = cert;
        }
      }

      return latestCert;
    }

    public static X509Certificate2 GetServerCertificate() {
      try {
        var certFile = ServerCerCertPath(GetRootFolder());
        if (!File.Exists(certFile)) {
          return null;
        }

        // Mono's Import throws PlatformNotSupportedException: the constructor reads the file.
        return new X509Certificate2(certFile);
      } catch (Exception e) {
        EventLog.WriteEntry(_evtLogSource, $"Exception in {nameof(GetServerCertificate)}\n{e}",
          EventLogEntryType.Error);
      }

      return null;
    }

    public static string GetRootFolder() {
      return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        Cognex, CNS);
    }

    public int CACertificatesInstalled() {
      var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
      try {
        store.Open(OpenFlags.ReadOnly);
        var matches = store.Certificates.Find(X509FindType.FindByIssuerName, Issuer, false);
        // 0 means none were found. -1 below means the store could not be read.
        return (matches != null ? matches.Count : 0);
      } catch (Exception e) {
        EventLog.WriteEntry(_evtLogSource, $"Exception in CACertificatesInstalled\n{e}", EventLogEntryType.Error);
      } finally {
        store.Close();
      }

      // -1 is kept distinct from 0 so callers can tell "none installed" from "store unavailable".
      return -1;
    }

    public void UninstallCA() {
      var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
      try {
        store.Open(OpenFlags.ReadWrite);
        var matches = store.Certificates.Find(X509FindType.FindByIssuerName, Issuer, false);
        // Removes every certificate whose issuer name matches Issuer, not only the latest one.
        store.RemoveRange(matches);
        EventLog.WriteEntry(_evtLogSource, "Cleared CA certificates", EventLogEntryType.Information);
      } catch (Exception e) {
        EventLog.WriteEntry(_evtLogSource, $"Exception while uninstalling CA cert\n{e}", EventLogEntryType.Error);
      } finally {
        store.Close();
      }
    }

    public int ServerCertificatesInstalled() {
      var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
      try {
        store.Open(OpenFlags.ReadOnly);
        var matches = store.Certificates.Find(X509FindType.FindByIssuerName, Issuer, false);
        return (matches != null ? matches.Count : 0);
      } catch (Exception e) {
        EventLog.WriteEntry(_evtLogSource, $"Exception in CACertificatesInstalled\n{e}", EventLogEntryType.Error);
      } finally {
        store.Close();
      }

      return -1;
    }

    public void UninstallServerCert() {
      var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
      try {
        store.Open(OpenFlags.ReadWrite);
        var matches = store.Certificates.Find(X509FindType.FindByIssuerName, Issuer, false);
        // Every server certificate issued by Issuer is removed from the machine's personal store.
        store.RemoveRange(matches);
        EventLog.WriteEntry(_evtLogSource, "Cleared server certificate", EventLogEntryType.Information);
      } catch (Exception e) {
        EventLog.WriteEntry(_evtLogSource, $"Exception while uninstalling server cert\n{e}", EventLogEntryType.Error);
      } finally {
        store.Close();
      }
    }

    public static string GetSSLServerCertTemplate(Assembly assembly = null) {
      return GetSSLTemplate(assembly, ServerCertTemplateResourceName);
    }

    public static string GetSSLCACertTemplate(Assembly assembly = null) {
      return GetSSLTemplate(assembly, CACertTemplateResourceName);
    }

    private static string GetSSLTemplate(Assembly assembly, string templateName) {
      if (assembly == null) {
        assembly = Assembly.GetExecutingAssembly();
      }

      try {
        // Matching uses Contains because manifest resource names carry a namespace prefix. First
        // throws when nothing matches, and the catch turns that into an empty string.
        var resource = assembly.GetManifestResourceNames()
          .First(s => s.Contains(templateName));
        if (String.IsNullOrEmpty(resource)) {
          return string.Empty;
        }

        using (var stream = assembly.GetManifestResourceStream(resource)) {
          if (stream == null) {
            return string.Empty;
          }

          using (var reader = new StreamReader(stream)) {
            return reader.ReadToEnd();
          }
        }
      } catch (Exception) {
        return string.Empty;
      }
    }
    #endregion Server certs
  }
}
