/*
 * Tests sign-in through ConnexionViewModel and AuthentificationService, each on a fresh database
 * whose seed data holds an admin account with password admin123. Tests that read
 * CurrentUser.Instance set it to null first, because that singleton outlives each test.
 */
using PatientManager.Models;
using PatientManager.Services;
using PatientManager.ViewModels;
using Xunit;

namespace PatientManager.Tests
{
    public class AuthentificationTests
    {
        [Fact]
        public void LaConnexionPasseParLaLicenceEtLeMotDePasse()
        {
            using var context = BaseDeTest.Creer();
            // Sign-in needs a licence row; the next test shows that without one nobody signs in.
            BaseDeTest.AjouterLicence(context, "STAT");
            CurrentUser.Instance.User = null;
            var viewModel = new ConnexionViewModel(new AuthentificationService(context), new LicenceService(context));
            Utilisateur connecte = null;
            viewModel.ConnexionReussie += (s, u) => connecte = u;

            viewModel.NomUtilisateur = "admin";
            // The password is the command parameter, so an empty one leaves the command disabled.
            Assert.False(viewModel.ConnexionCommand.CanExecute(""));
            // A wrong password raises no ConnexionReussie and sets the error message instead.
            viewModel.ConnexionCommand.Execute("mauvais");
            Assert.Null(connecte);
            Assert.Equal("Nom d'utilisateur ou mot de passe incorrect", viewModel.Message);

            Assert.True(viewModel.ConnexionCommand.CanExecute("admin123"));
            viewModel.ConnexionCommand.Execute("admin123");
            Assert.Equal("admin", connecte.NomUtilisateur);
            // On success the user passed by the event is the same object stored in the shared
            // singleton.
            Assert.Same(connecte, CurrentUser.Instance.User);
        }

        [Fact]
        public void SansLicenceValidePersonneNeSeConnecte()
        {
            using var context = BaseDeTest.Creer();
            CurrentUser.Instance.User = null;
            var viewModel = new ConnexionViewModel(new AuthentificationService(context), new LicenceService(context));
            // With no licence row the message is set by the constructor, before any attempt.
            Assert.Equal("La licence a expiré ou n'est pas valide. Veuillez contacter l'administrateur.", viewModel.Message);

            var connecte = false;
            viewModel.ConnexionReussie += (s, u) => connecte = true;
            viewModel.NomUtilisateur = "admin";
            viewModel.ConnexionCommand.Execute("admin123");

            Assert.False(connecte);
            Assert.Null(CurrentUser.Instance.User);
            // The attempt replaces that message with a shorter one and leaves the singleton null.
            Assert.Equal("La licence a expiré. Veuillez contacter l'administrateur.", viewModel.Message);
        }

        [Fact]
        public void LesIdentifiantsParDefautSeChangentPuisSeReinitialisent()
        {
            using var context = BaseDeTest.Creer();
            var service = new AuthentificationService(context);
            var admin = service.Authentifier("admin", "admin123");
            Assert.True(service.EstAdminAvecMotDePasseParDefaut(admin));

            // Both services run on one context, so the renamed tracked entity is the one returned
            // for the new credentials.
            service.MettreAJourIdentifiants(admin, "docteur", "secret99");
            Assert.False(service.EstAdminAvecMotDePasseParDefaut(admin));
            Assert.Null(service.Authentifier("admin", "admin123"));
            Assert.Same(admin, service.Authentifier("docteur", "secret99"));

            // Resetting finds the admin by Role, so the renamed account gets admin/admin123 back
            // and loses docteur/secret99.
            Assert.True(service.ReinitialiserIdentifiantsAdmin());
            Assert.Null(service.Authentifier("docteur", "secret99"));
            Assert.True(service.EstAdminAvecMotDePasseParDefaut(service.Authentifier("admin", "admin123")));
        }

        [Fact]
        public void UnCompteInactifNeSeConnectePas()
        {
            using var context = BaseDeTest.Creer();
            var service = new AuthentificationService(context);
            // Authentifier returns the tracked entity, so this change plus SaveChanges is stored.
            // From then on the EstActif filter excludes the account.
            service.Authentifier("admin", "admin123").EstActif = false;
            context.SaveChanges();

            Assert.Null(service.Authentifier("admin", "admin123"));
        }
    }
}
