/*
 * Edits the audit client settings of a ControlServiceConfig in a dialog. Each property reads and
 * writes a field of EditedData, which DialogBase takes from the config passed in, and raises its
 * own change notification. The class-level CustomValidation attribute checks the three values
 * together through AuditSettingsValidator.ValidateAuditSettings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Views;
using Cognex.NetworkServer.ServiceBase.Internal;
using Administrator.Client;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    [CustomValidation(typeof(AuditSettingsValidator), "ValidateAuditSettings")]
    public class AuditSettingsDialogViewModel : DialogBase<ControlServiceConfig, AuditSettingsDialog>
    {
        public AuditSettingsDialogViewModel(ControlServiceConfig config, Action<ControlServiceConfig> OKCallback)
            : base(config, OKCallback)
        {
        }

        [Display(Name = "Audit_Enabled", ResourceType = typeof(ApplicationStrings), Order = 1)]
        public bool Enabled
        {
            get { return EditedData.AuditClientEnabled; }
            set
            {
                EditedData.AuditClientEnabled = value;
                RaisePropertyChanged("Enabled");
            }
        }

        [Display(Name = "Host_Name_Field", ResourceType = typeof(ApplicationStrings), Order = 2)]
        public string Host
        {
            get { return EditedData.AuditServerHost; }
            set
            {
                EditedData.AuditServerHost = value;
                RaisePropertyChanged("Host");
            }
        }

        /// <summary>
        /// Shares Order 2 with Host, so the two rank equally in display order.
        /// </summary>
        [Display(Name = "Port", ResourceType = typeof(ApplicationStrings), Order = 2)]
        public int Port
        {
            get { return EditedData.AuditServerPort; }
            set
            {
                EditedData.AuditServerPort = value;
                RaisePropertyChanged("Port");
            }
        }
    }
}
