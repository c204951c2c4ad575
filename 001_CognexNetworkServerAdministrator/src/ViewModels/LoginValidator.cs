/*
 * Decides whether a login passes and, on success, moves the application on. An unauthenticated
 * login or a login error returns its message. A user flagged ChangePasswordOnNextLogon gets a
 * change-password dialog, and any other user gets the authenticated UI at once. The new password
 * is sent asynchronously, and it is stored and the main UI shown only if that call completes
 * without an exception.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using Cognex.NetworkServer.Administrator.Client.ViewModels;
using Cognex.NetworkServer.Administrator.Client.Service;
using Administrator.Client;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
using GalaSoft.MvvmLight.Threading;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    public class LoginValidator
    {
        public static ValidationResult ValidateLogin(LoginViewModel loginToValidate)
        {
            if (!loginToValidate.Authenticated)
                return new ValidationResult(ErrorResources.AuthenticationFailed);
            
            if (loginToValidate.LoginError)
                return new ValidationResult(loginToValidate.LoginErrorMessage);

            // Success is returned although the main UI is not shown yet; it appears only after the
            // new password is accepted.
            if (Session.CurrentUser.ChangePasswordOnNextLogon)
            {
                new ChangePasswordDialogViewModel(new UserCredentials(Session.CurrentUser.UserName, ""), ChangePasswordOK).ShowWindow();
                return ValidationResult.Success;
            }

            // Admin is now authenticated so load the main app
            ((App)Application.Current).ShowAuthenticatedUI();

            return ValidationResult.Success;
        }

        #region Private methods
        private static void ChangePasswordOK(UserCredentials userCredentials)
        {
            // Only starts the call; the async callback hands the same credentials on to
            // SetPasswordSuccessfull.
            ConnectionManager.Default.Users.Begin_SetPassword(userCredentials, 
                                                              ar => SetPasswordSuccessfull(ar, userCredentials), null);
        }

        /// <summary>
        /// Session.Password and the UI are updated on the dispatcher thread, since the callback may
        /// arrive on another thread. A failure is shown to the user there, and the main UI stays
        /// hidden.
        /// </summary>
        private static void SetPasswordSuccessfull(IAsyncResult ar, UserCredentials credentials)
        {
            try
            {
                // A failure of the server call surfaces here and is routed to the catch.
                ConnectionManager.Default.Users.End_SetPassword(ar);
                DispatcherHelper.RunAsync(() =>
                                             {
                                                 Session.Password = credentials.Password;
                                                 ((App) Application.Current).ShowAuthenticatedUI();
                                             });
            }
            catch (Exception ex)
            {
                DispatcherHelper.RunAsync(() => App.ShowError(ex));
            }
        } 
        #endregion
    }
}
