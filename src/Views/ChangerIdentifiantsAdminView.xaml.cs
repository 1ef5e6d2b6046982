/*
 * Lets a user replace their username and password, with the field prefilled from the current name.
 * Save validates the fields, calls the authentication service and raises IdentifiantsModifies on
 * success. Cancel raises the same event without saving, so the host cannot tell the two apart from
 * the event alone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PatientManager.Models;
using PatientManager.Services;

namespace PatientManager.Views
{
    public partial class ChangerIdentifiantsAdminView : UserControl
    {
        private readonly Utilisateur _utilisateur;
        private readonly AuthentificationService _authentificationService;

        public event EventHandler IdentifiantsModifies;

        public ChangerIdentifiantsAdminView(Utilisateur utilisateur, AuthentificationService authentificationService)
        {
            InitializeComponent();
            _utilisateur = utilisateur ?? throw new ArgumentNullException(nameof(utilisateur));
            _authentificationService = authentificationService ?? throw new ArgumentNullException(nameof(authentificationService));
            UserNameTextBox.Text = _utilisateur.NomUtilisateur;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The previous error is cleared first; the checks below stop at the first failure,
            // leaving one message.
            MessageTextBlock.Text = string.Empty;

            // Only the name is trimmed; the password is used exactly as typed, so spaces count
            // toward the 6-character minimum, e.g. "abc de" passes.
            var nouveauNom = UserNameTextBox.Text.Trim();
            var nouveauMotDePasse = NewPasswordBox.Password;
            var confirmation = ConfirmPasswordBox.Password;

            if (string.IsNullOrWhiteSpace(nouveauNom))
            {
                MessageTextBlock.Text = "Le nom d'utilisateur est obligatoire.";
                return;
            }

            if (string.IsNullOrWhiteSpace(nouveauMotDePasse))
            {
                MessageTextBlock.Text = "Le mot de passe est obligatoire.";
                return;
            }

            if (nouveauMotDePasse.Length < 6)
            {
                MessageTextBlock.Text = "Le mot de passe doit contenir au moins 6 caractères.";
                return;
            }

            if (nouveauMotDePasse != confirmation)
            {
                MessageTextBlock.Text = "La confirmation du mot de passe ne correspond pas.";
                return;
            }

            try
            {
                // If this throws, the message is shown inline and the event is not raised, so the
                // page stays open for another try.
                _authentificationService.MettreAJourIdentifiants(_utilisateur, nouveauNom, nouveauMotDePasse);
                MessageBox.Show("Identifiants administrateur mis à jour avec succès.", "Succès", MessageBoxButton.OK, MessageBoxImage.Information);
                IdentifiantsModifies?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                MessageTextBlock.Text = "Erreur lors de la mise à jour des identifiants : " + ex.Message;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            IdentifiantsModifies?.Invoke(this, EventArgs.Empty);
        }
    }
}
