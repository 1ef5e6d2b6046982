using PatientManager.Models;

namespace PatientManager.Services
{
    /// <summary>
    /// Utilisateur connecté, partagé par la fenêtre principale et les view models. Null tant que
    /// personne n'est connecté.
    /// </summary>
    public class CurrentUser
    {
        public static CurrentUser Instance { get; } = new CurrentUser();

        public Utilisateur User { get; set; }

        private CurrentUser() { }
    }
}
