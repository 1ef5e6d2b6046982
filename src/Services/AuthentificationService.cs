using System.Linq;
using Microsoft.AspNetCore.Identity;
using PatientManager.Models;

namespace PatientManager.Services
{
    /// <summary>
    /// Comptes utilisateurs. Les mots de passe sont stockés sous forme de hachage
    /// PasswordHasher (format version 3 d'ASP.NET Core Identity).
    /// </summary>
    public class AuthentificationService
    {
        private const string NomAdminParDefaut = "admin";
        private const string MotDePasseAdminParDefaut = "admin123";

        private readonly PatientManagerContext _context;
        private readonly PasswordHasher<Utilisateur> _hasher = new PasswordHasher<Utilisateur>();

        public AuthentificationService(PatientManagerContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Retourne l'utilisateur actif dont le mot de passe correspond, sinon null.
        /// </summary>
        public Utilisateur Authentifier(string nomUtilisateur, string motDePasse)
        {
            var utilisateur = _context.Utilisateurs.FirstOrDefault(u => u.NomUtilisateur == nomUtilisateur && u.EstActif);
            return utilisateur != null && VerifierMotDePasse(utilisateur, motDePasse) ? utilisateur : null;
        }

        public bool EstAdminAvecMotDePasseParDefaut(Utilisateur utilisateur)
        {
            return utilisateur.NomUtilisateur == NomAdminParDefaut && VerifierMotDePasse(utilisateur, MotDePasseAdminParDefaut);
        }

        public void MettreAJourIdentifiants(Utilisateur utilisateur, string nouveauNom, string nouveauMotDePasse)
        {
            utilisateur.NomUtilisateur = nouveauNom;
            utilisateur.MotDePasse = _hasher.HashPassword(utilisateur, nouveauMotDePasse);
            _context.SaveChanges();
        }

        /// <summary>
        /// Rend au compte administrateur (Role "Admin") les identifiants par défaut, que la
        /// prochaine connexion obligera à changer. Retourne false s'il n'existe pas.
        /// </summary>
        public bool ReinitialiserIdentifiantsAdmin()
        {
            var admin = _context.Utilisateurs.OrderBy(u => u.Id).FirstOrDefault(u => u.Role == "Admin");
            if (admin == null)
                return false;

            MettreAJourIdentifiants(admin, NomAdminParDefaut, MotDePasseAdminParDefaut);
            return true;
        }

        private bool VerifierMotDePasse(Utilisateur utilisateur, string motDePasse)
        {
            return _hasher.VerifyHashedPassword(utilisateur, utilisateur.MotDePasse, motDePasse ?? "") != PasswordVerificationResult.Failed;
        }
    }
}
