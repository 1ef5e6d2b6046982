using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PatientManager.Services;
using PatientManager.ViewModels;

namespace PatientManager.Views
{
    /// <summary>
    /// Interaction logic for ConnexionView.xaml
    /// </summary>
    public partial class ConnexionView : UserControl
    {
        private readonly AuthentificationService? _authService;
        private readonly LicenceService? _licenceService;

        public ConnexionView()
        {
            InitializeComponent();
        }

        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // Sign-in only runs when the DataContext is a ConnexionViewModel; otherwise the click
            // does nothing.
            if (DataContext is ConnexionViewModel viewModel)
            {
                // Récupérer le mot de passe depuis le champ passwordBox
                var password = PasswordBox.Password;
                
                // Vérifier que les champs ne sont pas nuls
                if (viewModel.NomUtilisateur != null && password != null && viewModel.ConnexionCommand.CanExecute(password))
                {
                    // Appeler la commande de connexion
                    viewModel.ConnexionCommand.Execute(password);
                }
            }
        }

        private void ForgotPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ConnexionViewModel connexionViewModel)
            {
                // The dialog reuses the view model's services and is owned by the main window, so
                // it stays above it; ShowDialog blocks until it closes.
                var window = new ResetPasswordWindow(connexionViewModel._authentificationService, connexionViewModel._licenceService)
                {
                    Owner = Application.Current.MainWindow
                };
                window.ShowDialog();
            }
            else
            {
                // Reached when the DataContext is not a ConnexionViewModel.
                MessageBox.Show("Service d'authentification indisponible.",
                    "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void NomUtilisateurTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Si l'utilisateur appuie sur Entrée dans le champ nom d'utilisateur, passer au champ mot de passe
            if (e.Key == Key.Return)
            {
                PasswordBox.Focus();
                // Stops Enter from bubbling further once focus has moved to the password field.
                e.Handled = true;
            }
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Si l'utilisateur appuie sur Entrée dans le champ mot de passe, déclencher la connexion
            if (e.Key == Key.Return)
            {
                if (DataContext is ConnexionViewModel viewModel)
                {
                    var password = PasswordBox.Password;
                    
                    // Same checks as ConnectButton_Click, so keep both in step. CanExecute gets
                    // the password so the command can refuse it.
                    if (viewModel.NomUtilisateur != null && password != null && viewModel.ConnexionCommand.CanExecute(password))
                    {
                        viewModel.ConnexionCommand.Execute(password);
                    }
                }
                // Enter is consumed even when sign-in is not attempted.
                e.Handled = true;
            }
        }
    }
}
