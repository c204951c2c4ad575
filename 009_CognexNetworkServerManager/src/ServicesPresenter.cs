/*
 * Presents the state of the directory services and lets the user configure, start and stop them
 * and manage the default admin user's password. The constructor wires view events to handlers,
 * then loads the saved ServiceConfig from the services data controller's file; it writes a default
 * config if none could be read and aligns the Windows start mode with it. GetServiceState turns
 * the install and running checks into one ServiceStatus, which UpdateControls and Configure both
 * use. Control changes after Start and Stop are posted to the main UI thread. Server certificates
 * for the password call are checked against a CA file cached in a static field.
 */
using Cognex.NetworkServer.LDAP.Client;
using Cognex.NetworkServer.ControlService.Application;
using Cognex.NetworkServer.Manager.Properties;
using Cognex.NetworkServer.ServiceBase;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace Cognex.NetworkServer.Manager
{
	public class ServicesPresenter : BasePresenter
	{
		/// <summary>
		/// Account name used for both password changes and reset messages.
		/// </summary>
		private const string DefaultUser = "adminserver";
		public const string CertDir = "ssl";
		public const string CACertFile = "cacert.cer";
		/// <summary>
		/// Shared by all instances and loaded on first validation; once a load succeeds, it is not
		/// reloaded for the rest of the process.
		/// </summary>
		private static X509Certificate _cachedCertificate = null;

		private readonly MainPresenter _main;
		private readonly ServicesView _view;

		/// <summary>
		/// Order matters here: events are hooked first, then the config is loaded or created, and
		/// only then is the start mode checked, because CheckStartupMode reads Configuration.
		/// </summary>
		public ServicesPresenter(MainPresenter main, ServicesView view)
		{
			_view = view;
			_main = main;

			// subscribe to view events
			_view.ConfigureServices += () => Configure(true);
			_view.StartServices += OnStart;
			_view.StopServices += OnStop;
			_view.ResetDefaultUser += ResetAdminUser;
			_view.SetDefaultUserPassword += SetAdminUserPassword;

			ServicesDataCtrl servicesCtrl;
			if (!RootDataCtrl.TryGetDataCtrl(out servicesCtrl))
			{
				// Without a services controller, Configuration stays null. UpdateControls
				// tolerates that through its null-conditional read.
				return;
			}

			// load the config model from connect config according to selected service
			string configFile = servicesCtrl.ConfigFilePath;
			if (File.Exists(configFile))
			{
				Configuration = servicesCtrl.DeserializeConfigFromFile(configFile);
			}

			// create config if it doesn't exist; may be result of fresh install or corrupted config
			if (null == Configuration)
			{
				Configuration = new ServiceConfig
				{
					AutoRestartOnFailure = true,
					AutoStart = true
				};
				WriteConfig();
			}
			// check the startup setting to ensure it matches config file
			CheckStartupMode(servicesCtrl);
		}

		public ServiceConfig Configuration
		{
			get;
			set;
		}

		public override ConfigurationStep ThisStep
		{
			get { return ConfigurationStep.Services; }
		}

		public override bool IsEnabled
		{
			get { return !_main.IsWorking; }
		}

		/// <summary>
		/// Button states by status: Running gives Start off and Stop on; LDAPOnly gives both on, so
		/// either action is possible; Stopped and NotInstalled give Start on and Stop off.
		/// </summary>
		public override void UpdateControls()
		{
			ServiceStatus status = GetServiceState();

			// update services state and button states
			_view.AreServicesRunning = status == ServiceStatus.Running;

			// block the adminuser controls if LDAP configuration is slave server or service is stopped or LDAP only is running
			_view.IsSetAdminEnabled = _main.Configurator?.GetLDAPConfig().IsSlaveServer == false && status == ServiceStatus.Running;
			_view.IsResetAdminEnabled = _view.IsSetAdminEnabled;

			if (status == ServiceStatus.Running)
			{
				_view.IsStartEnabled = false;
				_view.IsStopEnabled = true;
			}
			else if (status == ServiceStatus.LDAPOnly)
			{
				_view.IsStartEnabled = true;
				_view.IsStopEnabled = true;
			}
			else
			{
				_view.IsStartEnabled = true;
				_view.IsStopEnabled = false;
			}

			// default the service view checkbox state to the current configuration
			_view.AutoServicesStart = Configuration?.AutoStart == true;
		}

		/// <summary>
		/// Silently does nothing when no services controller is registered.
		/// </summary>
		public void WriteConfig()
		{
			if (RootDataCtrl.TryGetDataCtrl(out ServicesDataCtrl servicesCtrl))
			{
				servicesCtrl.WriteConfigFiles(Configuration, servicesCtrl.ConfigFilePath);
			}
		}

		/// <summary>
		/// Get state of Cognex services
		/// </summary>
		/// <returns>NotInstalled if either service isn't installed
		/// Stopped if the services are stopped
		/// LDAPOnly if only the LDAP service is running
		/// Running if the services are installed and running
		/// </returns>
		public ServiceStatus GetServiceState()
		{
			if (!RootDataCtrl.TryGetDataCtrl(out ServicesDataCtrl servicesCtrl))
			{
				return ServiceStatus.NotInstalled;
			}

			// Both services must be installed. If either one is missing, the result is
			// NotInstalled before any running check is made.
			if (!servicesCtrl.IsCNSServiceInstalled() || !servicesCtrl.IsLdapServiceInstalled())
			{
				return ServiceStatus.NotInstalled;
			}

			// check status of openldap service for master and just CNS for slave
			if (!_main.Configurator.GetLDAPConfig().IsSlaveServer)
			{
				// master machine
				if (servicesCtrl.IsCNSServiceRunning() && servicesCtrl.IsOpenLDAPServiceRunning())
				{
					return ServiceStatus.Running;
				}
				else if (servicesCtrl.IsOpenLDAPServiceRunning())
				{
					return ServiceStatus.LDAPOnly;
				}
				else
				{
					return ServiceStatus.Stopped;
				}
			}
			else
			{
				// else standby machine - only need to check openldap for running
				if (servicesCtrl.IsOpenLDAPServiceRunning())
				{
					return ServiceStatus.LDAPOnly;
				}
				else
				{
					return ServiceStatus.Stopped;
				}
			}
		}

		/// <summary>
		/// Restore the services to default settings.
		/// </summary>
		public void RestoreServices()
		{
			Configure(false);
		}

		public void ConfigureServices()
		{
			Configure(true);
		}

		/// <summary>
		/// Configure the services to the saved settings.
		/// </summary>
		/// <param name="force">Force the services to be re-configured even if there's no changes</param>
		private void Configure(bool force)
		{
			// cache the current running state
			ServiceStatus orginalState = GetServiceState();

			// check for correct installation
			if (ServiceStatus.NotInstalled == orginalState)
			{
				throw new MsgException(Resources.ServicesPresenter_Configure_The_Cognex_Directory_services_aren_t_installed,
					Resources.ServicesPresenter_Configure_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			bool isSlaveServer = _main.Configurator.GetLDAPConfig().IsSlaveServer;

			// change config if different or forced
			if ((Configuration.AutoRestartOnFailure != _view.AutoRestartService ||
				Configuration.AutoStart != _view.AutoServicesStart) ||
				force)
			{
				if (!RootDataCtrl.TryGetDataCtrl(out ServicesDataCtrl servicesCtrl))
				{
					return;
				}

				Configuration.AutoRestartOnFailure = _view.AutoRestartService;
				Configuration.AutoStart = _view.AutoServicesStart;

				// check if original state is stopped
				bool serviceShouldStart = orginalState != ServiceStatus.Stopped;

				// stop service to allow changes
				Stop();

				// attempt to save settings file and change startup mode
				if (SetStartupMode(servicesCtrl, Configuration.AutoStart, isSlaveServer))
				{
					// If the start mode change fails, the in-memory Configuration still holds the
					// new values, but the file keeps the old ones.
					WriteConfig();
				}

				// start service to reapply settings if it was running when config changed was detected
				if (serviceShouldStart)
				{
					Start();
				}
			}
		}

		/// <summary>
		/// Start services and update controls
		/// </summary>
		public void Start()
		{
			Run();
			// Refreshing controls and certificate details goes through InvokeToMain so the view is
			// touched on the main UI thread.
			_main.InvokeToMain.Post(delegate (object state)
			{
				UpdateControls();
				Cert.UpdateCertInfo();
				_main.UpdateViewsWithCertDetails();
			}, null);
		}

		/// <summary>
		/// The certificate counts are written to the event log before and after the start so the
		/// two entries can be compared. A missing certificate controller only changes the log text.
		/// </summary>
		private bool Run()
		{
			if (ServiceStatus.NotInstalled == GetServiceState())
			{
				throw new MsgException(Resources.ServicesPresenter_Configure_The_Cognex_Directory_services_aren_t_installed,
					Resources.ServicesPresenter_Configure_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			RootDataCtrl.TryGetDataCtrl(out CertificateDataCtrl certDataCtrl);
			EventLog.WriteEntry(RootDataCtrl.EvtLogSource, 
				certDataCtrl != null ? 
				$"Before service Start: CA certs found {certDataCtrl.CACertificatesInstalled()}, Server Certs Found {certDataCtrl.ServerCertificatesInstalled()}" :
				"Before service Start: CertificateDataCtrl not found.");

			// LDAP is started first. Because && short-circuits, CNS is not attempted if LDAP could
			// not be started or the user cancelled its retry prompt.
			bool successStart = StartLDAPServer() && StartCNSServer();

			EventLog.WriteEntry(RootDataCtrl.EvtLogSource,
				certDataCtrl != null ? 
				$"After service Start: CA certs found {certDataCtrl.CACertificatesInstalled()}, Server Certs Found {certDataCtrl.ServerCertificatesInstalled()}" :
				"After service Start: CertificateDataCtrl not found.");

			return successStart;
		}

		/// <summary>
		/// Stop services and update controls
		/// </summary>
		public void Stop()
		{
			RootDataCtrl.TryGetDataCtrl(out CertificateDataCtrl certDataCtrl);
			EventLog.WriteEntry(RootDataCtrl.EvtLogSource, 
				certDataCtrl != null ? 
				$"Before service Stop: CA certs found {certDataCtrl.CACertificatesInstalled()}, Server Certs Found {certDataCtrl.ServerCertificatesInstalled()}" :
				"Before service Stop: CertificateDataCtrl not found.");

			StopCNS();
			StopLDAP();

			EventLog.WriteEntry(RootDataCtrl.EvtLogSource,
				certDataCtrl != null ?
				$"After service Stop: CA certs found {certDataCtrl.CACertificatesInstalled()}, Server Certs Found {certDataCtrl.ServerCertificatesInstalled()}" :
				"After service Stop: CertificateDataCtrl not found.");

			_main.InvokeToMain.Post(delegate (object state) // Must update the controls on the main UI thread.
			{
				UpdateControls();

			}, null);
		}

		/// <summary>
		/// Only MsgException is shown to the user here; other exceptions propagate out of the event
		/// handler. The cursor is reset only when the call returns or a MsgException is caught.
		/// </summary>
		private void OnStart()
		{
			_view.Cursor = Cursors.WaitCursor;

			try
			{
				Start();
			}
			catch (MsgException msgEx)
			{
				MessageBox.Show(msgEx.Message, msgEx.Caption, msgEx.ButtonOptions, msgEx.Icon);
			}

			_view.Cursor = Cursors.Default;
		}

		private void OnStop()
		{
			_view.Cursor = Cursors.WaitCursor;

			try
			{
				Stop();
			}
			catch (MsgException msgEx)
			{
				MessageBox.Show(msgEx.Message, msgEx.Caption, msgEx.ButtonOptions, msgEx.Icon);
			}

			_view.Cursor = Cursors.Default;
		}

		#region helpers
		/// <summary>
		/// Brings the Windows start mode in line with Configuration.AutoStart. It changes the mode
		/// only when the two disagree, passes false as the second argument, and logs any failure
		/// without rethrowing.
		/// </summary>
		private void CheckStartupMode(ServicesDataCtrl ctrl)
		{
			try
			{
				bool cdsAuto = ctrl.AreServicesSetToAuto();

				if (Configuration.AutoStart && !cdsAuto)
				{
					ctrl.ChangeStartMode(System.ServiceProcess.ServiceStartMode.Automatic, false);
				}
				else if (!Configuration.AutoStart & cdsAuto)
				{
					ctrl.ChangeStartMode(System.ServiceProcess.ServiceStartMode.Manual, false);
				}
			}
			catch (Exception ex)
			{
				EventLog.WriteEntry(RootDataCtrl.EvtLogSource, $"CDSException while configuring service startup:\n{ex}", 
					EventLogEntryType.Error);
			}
		}

		#region adminuser
		/// <summary>
		/// View entry point. Every failure, including a password mismatch, goes to
		/// HandleSetPasswordException. The cursor is restored in finally.
		/// </summary>
		private void SetAdminUserPassword()
		{
			try
			{
				_view.Cursor = Cursors.WaitCursor;
				SetAdminUserPassword(_view.CurrentPassword, _view.NewPassword, _view.VerifyPassword);
				HandleSetPasswordSuccess();
			}
			catch (Exception ex)
			{
				HandleSetPasswordException(ex);
			}
			finally
			{
				_view.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Throws CDSException when the two new passwords differ, before any network call is made.
		/// Otherwise it sends the new password for the default user over HTTP or HTTPS, as
		/// SolutionConfiguration selects.
		/// </summary>
		public void SetAdminUserPassword(string currentPassword, string newPassword, string verifyPassword)
		{
			// Install the validation callback here only
			ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;

			if (!newPassword.Equals(verifyPassword))
			{
				throw new CDSException(ErrorCodes.PasswordsDidntMatch);
			}

			// The current password is placed in Session as the default user's credentials before
			// the client is created.
			Session.UserName = DefaultUser;
			Session.Password = currentPassword;

			IControlServiceClient cds = new CDSClient(
				string.Format("{0}{1}{2}:{3}/{4}",
					SolutionConfiguration.HTTPS ? Uri.UriSchemeHttps : Uri.UriSchemeHttp,
					Uri.SchemeDelimiter, RootDataCtrl.GetHostName(""), SolutionConfiguration.SecurePort, SolutionConfiguration.ServiceName));

			var credentials = new UserCredentials(DefaultUser, newPassword);
			cds.Users.SetPassword(credentials);
		}


		/// <summary>
		/// Clears only the new-password fields, so the current password the user typed is kept for
		/// a retry.
		/// </summary>
		private void HandleCDSException(CDSException cnsEx)
		{
			_view.NewPassword = "";
			_view.VerifyPassword = "";

			// Write to the event log
			EventLog.WriteEntry(RootDataCtrl.EvtLogSource, $"CDSException while setting adminserver pw:\n{cnsEx}",
				EventLogEntryType.Error);

			_main.ShowMessageBox(CDSExceptionFormatter.FormatMessage(cnsEx),
				Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Clears all three fields, since the current password is the one judged wrong.
		/// </summary>
		private void HandleInvalidCurrentPassword(Exception webEx)
		{
			_view.CurrentPassword = "";
			_view.NewPassword = "";
			_view.VerifyPassword = "";

			string message = string.Format(Resources.InvalidPasswordForUserAdminserver_StringFormat, DefaultUser);

			// Write to the event log
			EventLog.WriteEntry(RootDataCtrl.EvtLogSource, $"WebException while setting adminserver pw:\n{webEx}",
				EventLogEntryType.Error);

			_main.ShowMessageBox(message, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
		}

		private void HandleSetPasswordSuccess()
		{
			_view.CurrentPassword = "";
			_view.NewPassword = "";
			_view.VerifyPassword = "";

			_main.ShowMessageBox(Resources.PasswordSet, Resources.Success, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Checks are tried in a fixed order and the first match wins: a CDSException on the
		/// exception itself, then on its inner exception, then one parsed from the message text,
		/// then from the inner message. After that, a ProtocolError WebException (outer, then
		/// inner) counts as a wrong current password. Anything else falls through to a generic
		/// error.
		/// </summary>
		private void HandleSetPasswordException(Exception ex)
		{
			CDSException cdsEx = ex as CDSException;
			CDSException cdsInnEx = ex?.InnerException as CDSException;
			CDSException cdsMessageEx = null;
			CDSException cdsInnerMessageEx = null;
			WebException webEx = ex as WebException;
			WebException webInnEx = ex?.InnerException as WebException;

			if (cdsEx != null)
			{
				HandleCDSException(cdsEx);
				return;
			}

			if (cdsInnEx != null)
			{
				HandleCDSException(cdsInnEx);
				return;
			}

			// Check the message itself because of WCF reformatting; can't capture the InnerException
			if (CDSException.TryGetCDSExceptionFromMessage(ex?.Message, out cdsMessageEx))
			{
				HandleCDSException(cdsMessageEx);
				return;
			}

			// Check the inner message on the exception for the CDSException
			if (CDSException.TryGetCDSExceptionFromMessage(ex?.InnerException?.Message, out cdsInnerMessageEx))
			{
				HandleCDSException(cdsInnerMessageEx);
				return;
			}

			// Check for InvalidCurrentPassword
			if (webEx != null)
			{
				// Status is compared by its enum name, so only WebExceptionStatus.ProtocolError
				// takes this branch.
				if (webEx.Status.ToString().Equals("ProtocolError"))
				{
					HandleInvalidCurrentPassword(webEx);
					return;
				}
			}

			// Check for InvalidCurrentPassword on inner exception
			if (webInnEx != null)
			{
				if (webInnEx.Status.ToString().Equals("ProtocolError"))
				{
					HandleInvalidCurrentPassword(webInnEx);
					return;
				}
			}

			// Clear the fields after error
			_view.NewPassword = "";
			_view.VerifyPassword = "";

			// Write to the event log
			EventLog.WriteEntry(RootDataCtrl.EvtLogSource, $"Exception while setting adminserver pw:\n{ex}",
				EventLogEntryType.Error);

			_main.ShowMessageBox(Resources.PasswordFailedUnknownError, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Loads the CA certificate from the ssl folder under the application root the first time
		/// it is called. A load error leaves the cache null, so every connection is rejected until
		/// a later call loads the file. No certificate, or a RemoteCertificateNotAvailable flag,
		/// also rejects. Otherwise the result depends only on MatchCerts.
		/// </summary>
		private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			try
			{
				if (_cachedCertificate == null)
				{
					_cachedCertificate = X509Certificate.CreateFromCertFile(Path.Combine(Path.Combine(ControlServiceApplication.GetRootFolder(), CertDir), CACertFile));
				}
			}
			catch (Exception)
			{
				_cachedCertificate = null;
			}

			if (certificate == null || (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
			{
				return false;
			}

			return (_cachedCertificate != null && MatchCerts(_cachedCertificate, certificate));
		}

		/// <summary>
		/// Builds a chain for the received certificate with the expected CA added as an extra
		/// store. The result is true only if the chain builds and one of its elements has the CA's
		/// thumbprint, compared ignoring case. Any exception gives false.
		/// </summary>
		private static bool MatchCerts(X509Certificate expectedCert, X509Certificate receivedCert)
		{
			try
			{
				using (X509Certificate2 caCert = new X509Certificate2(expectedCert))
				using (X509Certificate2 serverCert = new X509Certificate2(receivedCert))
				using (X509Chain caChain = new X509Chain())
				{
					caChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
					// AllowUnknownCertificateAuthority lets the chain build to a CA that is not in
					// the machine's trusted root store. The thumbprint loop then decides whether
					// it is the expected CA.
					caChain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
					caChain.ChainPolicy.ExtraStore.Add(caCert);

					if (!caChain.Build(serverCert))
					{
						return false;
					}

					foreach (X509ChainElement element in caChain.ChainElements)
					{
						if (string.Equals(element.Certificate.Thumbprint, caCert.Thumbprint, StringComparison.OrdinalIgnoreCase))
						{
							return true;
						}
					}

					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Reset the adminserver user to the factory default
		/// </summary>
		private void ResetAdminUser()
		{
			string errMessage = string.Format(Properties.Resources.ServicesPresenter_ResetAdminUser_Failed_to_reset_the_adminserver_user,
				DefaultUser);
			_view.Cursor = Cursors.WaitCursor;

			try
			{
				// ensure openldap is running
				StartLDAPServer();

				if(!RootDataCtrl.TryGetDataCtrl(out LdapDataCtrl ldapCtrl))
				{
					// Shown by the catch below, which goes on to the restart and the cursor.
					throw new MsgException(errMessage, Resources.Error, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
				}

				// do reset
				string successMessage = string.Format(Resources.UserAdminserverHasBeenResetToTheFactoryDefault,
				DefaultUser);

				ldapCtrl.ResetAdminUser();

				_main.ShowMessageBox(successMessage, Resources.Success, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
			}
			catch (MsgException msgEx)
			{
				// Shows errMessage, not the caught exception's own text, so every MsgException
				// from the try block gets the same reset-failed message.
				_main.ShowMessageBox(errMessage, Resources.Error, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
				EventLog.WriteEntry(RootDataCtrl.EvtLogSource, $"Exception while resetting adminserver pw.\n{msgEx}", EventLogEntryType.Error);
			}
			catch (Exception ex)
			{
				_main.ShowMessageBox(Properties.Resources.ServicesPresenter_ResetAdminUser_Exception__ + ex.Message, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				EventLog.WriteEntry(RootDataCtrl.EvtLogSource, $"Exception while resetting adminserver pw.\n{ex}", EventLogEntryType.Error);
			}
			// reset CNS Service if the OpenLDAP Service is started first to reload the changed ldap config
			try
			{
				// Only MsgException is caught here. Any other exception from the restart leaves
				// the cursor as WaitCursor.
				Stop();
				Start();
			}
			catch (MsgException msgEx)
			{
				MessageBox.Show(msgEx.Message, msgEx.Caption, msgEx.ButtonOptions, msgEx.Icon);
			}
			_view.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Set the startup mode of the services.
		/// </summary>
		private bool SetStartupMode(ServicesDataCtrl ctrl, bool autoStart, bool isSecondary = false)
		{
			try
			{
				ctrl.ChangeStartMode(autoStart ? System.ServiceProcess.ServiceStartMode.Automatic : System.ServiceProcess.ServiceStartMode.Manual, isSecondary);
				return true;
			}
			catch (Exception ex)
			{
				// could not change service startup mode
				EventLog.WriteEntry(RootDataCtrl.EvtLogSource, $"Service startup error.\n{ex}", EventLogEntryType.Error);
				return false;
			}
		}

		private void StopCNS()
		{
			if(RootDataCtrl.TryGetDataCtrl(out ServicesDataCtrl ctrl))
			{
				ctrl.StopCNSServer();
			}
		}

		private void StopLDAP()
		{
			StopLDAPServer();
		}

		/// <summary>
		/// Returns false if there is no controller or CNS is not installed. Otherwise it keeps
		/// retrying while the user answers OK to the failure prompt, and returns false only after
		/// Cancel.
		/// </summary>
		public bool StartCNSServer()
		{
			if(!RootDataCtrl.TryGetDataCtrl(out ServicesDataCtrl ctrl))
			{
				return false;
			}

			bool success = false;

			if (ctrl.IsCNSServiceInstalled())
			{
				bool retVal = false;
				while (!retVal)
				{
					if (ctrl.StartCNSServer())
					{
						retVal = true;
						success = true;
					}
					else if (_main.ShowMessageBox(Resources.FailuretostartserviceTryagain, Resources.Error, MessageBoxButtons.OKCancel,
											MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Cancel)
					{
						retVal = true;
					}
				}
			}
			return success;
		}

		/// <summary>
		/// The install check uses the services controller, but the start itself goes through the
		/// Configurator. The retry and cancel behaviour matches StartCNSServer.
		/// </summary>
		public bool StartLDAPServer()
		{
			if(!RootDataCtrl.TryGetDataCtrl(out ServicesDataCtrl ctrl))
			{
				return false;
			}

			bool success = false;

			if (ctrl.IsLdapServiceInstalled())
			{
				bool retVal = false;
				while (!retVal)
				{
					if (_main.Configurator.StartLDAPServer())
					{
						success = true;
						retVal = true;
					}
					else if (_main.ShowMessageBox(Resources.FailuretostartserviceTryagain, Resources.Error, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)
						== DialogResult.Cancel)
					{
						retVal = true;
					}
				}
			}
			return success;
		}

		private void StopLDAPServer()
		{
			_main.Configurator.StopLDAPServer();
		}
		#endregion

		#endregion

		/// <summary>
		/// NotInstalled is 0, so a default ServiceStatus value reads as NotInstalled.
		/// </summary>
		public enum ServiceStatus
		{
			NotInstalled = 0,
			Running = 1,
			LDAPOnly = 2,
			Stopped = 3
		}
	}


}
