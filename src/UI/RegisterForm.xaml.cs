/*
 * Shows a dialog where the user either registers a serial number or starts a trial, sending the
 * email address and product id from the supplied view model to the registration service. On
 * success, each handler copies the returned token into the public field and onto the view model,
 * sets DialogResult to true and closes the window. On failure, it shows the reply's error and
 * leaves the dialog open for another try.
 */
using IxviVex.Configuration;
using IxviVex.Models;
using System;
using System.Windows;

namespace IxviVex.UI
{
    /// <summary>
    /// Interaction logic for RegisterForm.xaml
    /// </summary>
    public partial class RegisterForm : Window
    {
        /// <summary>
        /// Null until a request succeeds; then holds the raw token the service returned.
        /// </summary>
        public string newRegistrationToken;

        public RegisterForm(Register.RegisterViewModel vm)
        {
            InitializeComponent();

            // Set Data Context
            DataContext = vm;
            newRegistrationToken = null;

            // do not allow to start trials if the user is already in trial
            if (vm.isInTrial)
                btnTrial.Visibility = Visibility.Hidden;
        }

        // Handle New Clicks
        private async void Button_Click(Object sender, RoutedEventArgs e)
        {
            // Disabling the whole window stops a second click while the awaited request runs; it
            // is enabled again after either outcome.
            IsEnabled = false;

            // Register Serial Number
            Models.Registration reply = await Registrations.RegisterSerialNumber(((Register.RegisterViewModel)DataContext).emailAddress, ((Register.RegisterViewModel)DataContext).newSerialNumber, ((Register.RegisterViewModel)DataContext).productId);

            // A null reply or a non-blank error counts as failure.
            if (reply != null && string.IsNullOrWhiteSpace(reply.error))
            {
                ((Register.RegisterViewModel)DataContext).newRegistrationToken = newRegistrationToken = reply.token;

                ((Register.RegisterViewModel)this.DataContext).currentRegistration = Register.Token.DecryptToken((string)newRegistrationToken);
                MessageBox.Show(((Register.RegisterViewModel)this.DataContext).registrationStatus ?? "", "Serial Number", MessageBoxButton.OK, MessageBoxImage.Information);
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                // A null reply gives an empty message.
                MessageBox.Show(reply?.error ?? "", "Serial Number", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            IsEnabled = true;
        }

        // Handle Start Trial
        private async void btnTrial_Click(object sender, RoutedEventArgs e)
        {
            IsEnabled = false;

            // Start Trial
            Models.Registration reply = await Registrations.StartTrial(((Register.RegisterViewModel)DataContext).emailAddress, ((Register.RegisterViewModel)DataContext).productId);

            if (reply != null && string.IsNullOrWhiteSpace(reply.error))
            {
                // Unlike the serial number path, the trial token is not decrypted here and no
                // confirmation is shown.
                newRegistrationToken = ((Register.RegisterViewModel)this.DataContext).newRegistrationToken = reply.token;

                this.DialogResult = true;
                this.Close();
            }
            else
            {
                MessageBox.Show(reply?.error ?? "", "Serial Number", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            IsEnabled = true;

        }
    }
}
