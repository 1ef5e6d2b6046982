using System;
using System.Windows.Input;
using PatientManager.Services;
using PatientManager.Models;
using PatientManager.Commands;

namespace PatientManager.ViewModels
{
    // Déclare que la classe doit exposer les événements et les commandes nécessaires au binding de la vue.
    public class ConnexionViewModel : ViewModelBase
    {
        // Champs privés pour stocker l'état du formulaire de connexion
        private string _nomUtilisateur;
        private string _message;

        // Référence au service d'authentification
        public AuthentificationService _authentificationService { get; }

        public LicenceService _licenceService { get; }
        public string NomUtilisateur
        {
            get => _nomUtilisateur;
            set => SetProperty(ref _nomUtilisateur, value);
        }
        
        // Message d'erreur ou d'avertissement à afficher à l'utilisateur
        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        // Commande qui lie le bouton de connexion de la vue à la méthode de vérification.
        public ICommand ConnexionCommand { get; }

        // Événement levé quand la connexion est réussie
        public event EventHandler<Utilisateur> ConnexionReussie;


        // --- Constructeur ---
        public ConnexionViewModel(AuthentificationService authentificationService, LicenceService licenceService)
        {
            _authentificationService = authentificationService;
            _licenceService = licenceService;
            // The command is created before the licence check so it exists even when the
            // constructor returns early on an invalid licence.
            ConnexionCommand = new RelayCommand(ExecuterConnexion, PeutExecuterConnexion);

            // Vérification de la licence au démarrage
            if (!_licenceService.VerifierLicence())
            {
                Message = "La licence a expiré ou n'est pas valide. Veuillez contacter l'administrateur.";
                // Returning here keeps the invalid-licence message and skips the expiry warning
                // below.
                return;
            }

            // Afficher l'état de la licence
            var expiration = _licenceService.ObtenirDateExpiration();
            if (expiration.HasValue)
            {
                // TotalDays is fractional and uses local time. An expiry 10.5 days ahead gives
                // 10.5, which is under 30 and shows the warning.
                var joursRestants = (expiration.Value - DateTime.Now).TotalDays;
                if (joursRestants < 30)
                {
                    Message = $"Attention : Votre licence expire le {expiration.Value.ToShortDateString()}";
                }
            }
        }

        // Logique de la commande ConnexionCommand (vérifie si le bouton peut être cliqué)
        private bool PeutExecuterConnexion(object parameter)
        {
            // The parameter must be the password as a string. Any other type gives null, which
            // keeps the button disabled.
            var motDePasse = parameter as string;
            // Le bouton est cliquable seulement si le nom et le mot de passe sont remplis
            return !string.IsNullOrEmpty(NomUtilisateur) && !string.IsNullOrEmpty(motDePasse);
        }

        // Logique de la commande ConnexionCommand (action de clic)
        private void ExecuterConnexion(object parameter)
        {
            var motDePasse = parameter as string;

            // The licence is checked again on each click because the constructor check runs only
            // once, when the screen opens.
            if (!_licenceService.VerifierLicence())
            {
                Message = "La licence a expiré. Veuillez contacter l'administrateur.";
                return;
            }

            // 1. Appel au service d'authentification
            var utilisateur = _authentificationService.Authentifier(NomUtilisateur, motDePasse);

            if (utilisateur != null)
            {
                // 2. Connexion réussie !
                // Stocker l'utilisateur dans le singleton
                CurrentUser.Instance.User = utilisateur;

                // Déclenche l'événement pour informer de la réussite
                ConnexionReussie?.Invoke(this, utilisateur);
            }
            else
            {
                // 3. Échec de la connexion
                Message = "Nom d'utilisateur ou mot de passe incorrect";
            }
        }
    }
}
