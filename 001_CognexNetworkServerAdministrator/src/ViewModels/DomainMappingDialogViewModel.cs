/*
 * A dialog view model that edits a RemoteAuthMapping through DialogBase, which receives the
 * mapping and a callback for OK. Each property reads and writes the base's EditedData and raises a
 * change notification. The Display attributes supply localized labels and ordering, Required marks
 * mandatory fields, and the class-level CustomValidation runs
 * DomainMappingValidator.ValidDomainMapping over the whole object.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Administrator.Client;
using Cognex.NetworkServer.Administrator.Client.Framework;
using Cognex.NetworkServer.Administrator.Client.Views;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    [CustomValidation(typeof(DomainMappingValidator), "ValidDomainMapping")]
    public class DomainMappingDialogViewModel : DialogBase<RemoteAuthMapping, DomainMappingDialog>
    {
        /// <summary>
        /// Both arguments go straight to DialogBase; this class adds no state of its own.
        /// </summary>
        public DomainMappingDialogViewModel(RemoteAuthMapping mapping, Action<RemoteAuthMapping> OKCallback)
            : base(mapping, OKCallback)
        {

        }

        #region Properties
        [Display(Name = "Domain_Column", ResourceType = typeof(ApplicationStrings), Order = 1)]
        [Required]
        public string Domain
        {
            // Reads through to EditedData, so the dialog holds no copy of the value apart from the
            // edited object.
            get { return EditedData.Domain; }
            set
            {
                EditedData.Domain = value;
                RaisePropertyChanged("Domain");
            }
        }

        [Display(Name = "Hostname_Column", ResourceType = typeof(ApplicationStrings), Order = 2)]
        [Required]
        public string Host
        {
            get { return EditedData.Host; }
            set
            {
                EditedData.Host = value;
                RaisePropertyChanged("Host");
            }
        }

        [Display(Name = "Port_Column", ResourceType = typeof(ApplicationStrings), Order = 2)]
        [Required]
        public int Port
        {
            get { return EditedData.Port; }
            set
            {
                EditedData.Port = value;
                RaisePropertyChanged("Port");
            }
        }
        #endregion

        public override string ToString()
        {
            // The Domain value doubles as the display text, and it is null while no domain is set.
            return Domain;
        }
    }
}
