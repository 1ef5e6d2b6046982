using System;
using System.Windows;
using PatientManager.Services;

namespace PatientManager.Views
{
    /// <summary>
    /// Mot de passe oublié : l'adresse e-mail de la licence active sert de preuve. Quand elle
    /// correspond, le compte administrateur reprend admin / admin123.
    /// </summary>
    public partial class ResetPasswordWindow : Window
    {
        private readonly AuthentificationService _authentificationService;
        private readonly LicenceService _licenceService;

        public ResetPasswordWindow(AuthentificationService authentificationService, LicenceService licenceService)
        {
            InitializeComponent();
            _authentificationService = authentificationService;
            _licenceService = licenceService;
        }

        private void ReinitialiserButton_Click(object sender, RoutedEventArgs e)
        {
            var email = EmailTextBox.Text.Trim();
            var emailLicence = _licenceService.GetEmailDeLaLicence();

            // A blank entry, or a licence without an address, never matches.
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(emailLicence) ||
                !string.Equals(email, emailLicence.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                MessageTextBlock.Text = "Adresse e-mail incorrecte ou absente de la licence.";
                return;
            }

            if (!_authentificationService.ReinitialiserIdentifiantsAdmin())
            {
                MessageTextBlock.Text = "Aucun compte administrateur à réinitialiser.";
                return;
            }

            MessageBox.Show("Les identifiants administrateur ont été réinitialisés (admin / admin123).\nVous devrez les modifier à la prochaine connexion.", "Réinitialisation", MessageBoxButton.OK, MessageBoxImage.Information);
            Close();
        }
    }
}
