/*
 * Hosts the application's single navigation frame and decides at startup which page it shows. The
 * constructor opens or creates the SQLite database, starts an online schema check without waiting
 * for it, and builds the authentication and licence services on that context. It then shows either
 * the licence page or the login page. Pages are chained through their events: login leads to
 * patient search or to the admin credential page, search leads to patient editing, and saving
 * returns to search.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using PatientManager.Models;
using PatientManager.Security;
using PatientManager.Services;
using PatientManager.ViewModels;
using PatientManager.Views;

namespace PatientManager
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared by every page and dialog opened from this window; replaced only when the licence
        /// flow rebuilds the database.
        /// </summary>
        private PatientManagerContext _context;
        /// <summary>
        /// Both services are built on _context and are recreated together with it, so they keep
        /// using the current database.
        /// </summary>
        private AuthentificationService _authentificationService;
        public LicenceService _licenceService;

        public MainWindow()
        {
            InitializeComponent();
            _context = InitialiserBaseDeDonnees();
            // Started without awaiting, so startup goes on while the network check runs; any
            // failure inside it is swallowed and never reaches the constructor.
            _ = VerifierEtAppliquerMigrationsOnline();

            // A null context means initialisation already showed an error or found an encrypted
            // file with no key; the application shuts down and the rest of the constructor is
            // skipped.
            if (_context == null)
            {
                Application.Current.Shutdown();
                return;
            }

            _authentificationService = new AuthentificationService(_context);
            _licenceService = new LicenceService(_context);

            MettreAJourHeader();

            // An invalid licence shows the licence page instead of the login page; login is
            // offered only once LicenceEnregistree fires.
            if (!_licenceService.VerifierLicence())
            {
                MessageBox.Show("La licence de l'application a expiré. Veuillez contacter l'administrateur.", "Licence expirée", MessageBoxButton.OK, MessageBoxImage.Warning);

                var licenceView = new LicenceView(_licenceService);
                licenceView.LicenceEnregistree += (s, e) =>
                {
                    MettreAJourHeader();
                    // The keyless context can no longer read the encrypted file, so the services
                    // move to the new context. On failure the current one is kept.
                    var contexteChiffre = MigrerVersBaseChiffree();
                    if (contexteChiffre != null)
                    {
                        _context = contexteChiffre;
                        _authentificationService = new AuthentificationService(_context);
                        _licenceService = new LicenceService(_context);
                    }
                    AfficherConnexion();
                };
                MainFrame.Navigate(licenceView);
                return;
            }

            AfficherConnexion();
        }

        /// <summary>
        /// Probes the update address with a HEAD request limited to 3 seconds and runs the schema
        /// updater only on a success status. The updater's URL gets a t parameter holding the
        /// current Unix time in seconds, so each call requests a distinct address. Timeouts,
        /// network errors and updater failures are all caught and ignored, so the application keeps
        /// working offline.
        /// </summary>
        private async Task VerifierEtAppliquerMigrationsOnline()
        {
            try
            {
                using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(3) })
                using (var requete = new HttpRequestMessage(HttpMethod.Head, "https://updates.example/update/version.json"))
                using (var reponse = await http.SendAsync(requete))
                {
                    if (!reponse.IsSuccessStatusCode)
                    {
                        return;
                    }

                    var updater = new OnlineSchemaUpdater(_context);
                    await updater.TryUpdateAsync("https://updates.example/update/version.json?t=" + DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns a ready context for the database file next to the executable, or null after
        /// showing an error. A missing file gets a fresh schema, an existing file is test-opened,
        /// and a file SQLite reports as not a database or encrypted is rebuilt through
        /// MigrerVersBaseChiffree when a key is available.
        /// </summary>
        private PatientManagerContext InitialiserBaseDeDonnees()
        {
            var cheminBase = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "patientmanager.db");
            bool baseExiste = File.Exists(cheminBase);
            bool cleDisponible = !string.IsNullOrEmpty(DatabaseKeyProvider.GetDatabaseKey());

            // A zero-byte file holds no schema, so it is deleted and treated as missing; if
            // deletion fails, baseExiste stays true and the file goes through the open test below.
            if (baseExiste && new FileInfo(cheminBase).Length == 0)
            {
                try
                {
                    File.Delete(cheminBase);
                    baseExiste = false;
                }
                catch
                {
                }
            }

            try
            {
                var context = new PatientManagerContext();

                if (!baseExiste)
                {
                    context.Database.EnsureCreated();
                }
                else
                {
                    try
                    {
                        // Opening and closing at once is only a probe, so an unreadable file fails
                        // here where the message filter can catch it.
                        context.Database.OpenConnection();
                        context.Database.CloseConnection();
                    }
                    catch (SqliteException ex) when (ex.Message.Contains("file is not a database") || ex.Message.Contains("file is encrypted"))
                    {
                        // Only those two SQLite messages are handled here; any other error falls
                        // to the outer catch and returns null.
                        if (cleDisponible)
                        {
                            // The rebuilt context is returned directly, so the migrations below do
                            // not run on this path; a null from the rebuild is passed on.
                            return MigrerVersBaseChiffree();
                        }

                        MessageBox.Show("La base de données est chiffrée mais l'identifiant client est manquant.\n\nFichier manquant : client.id\n\nVeuillez enregistrer une licence valide.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                        return null;
                    }
                }

                try
                {
                    new DatabaseMigration(context).ExecuterMigrations();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erreur lors de l'exécution des migrations.\n\nDétails : " + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // Forces a real query so a broken schema or connection throws inside this try and
                // yields null instead of failing later on a page.
                context.Licences.Count();
                return context;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors de l'initialisation de la base de données.\n\n" +
                                $"Détails : {ex.Message}\n\n" +
                                "Solution : Fermez toutes les instances et redémarrez.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the database file in this order: back it up, read it through a keyless
        /// connection, delete it with its -shm/-wal companions, create a new one with the default
        /// context, copy the rows from the backup and save. On failure it restores the backup and
        /// returns null.
        /// </summary>
        private PatientManagerContext MigrerVersBaseChiffree()
        {
            var cheminBase = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "patientmanager.db");
            var cheminSauvegarde = cheminBase + ".backup";
            PatientManagerContext nouveauContexte = null;

            try
            {
                if (File.Exists(cheminBase))
                {
                    // The copy overwrites any earlier backup; it is what the rows are read from
                    // once the file is deleted, and what the catch restores.
                    File.Copy(cheminBase, cheminSauvegarde, true);
                }

                var optionsBuilder = new DbContextOptionsBuilder<PatientManagerContext>();
                optionsBuilder.UseSqlite("Data Source=" + cheminBase);

                using (var ancienContexte = new PatientManagerContext(optionsBuilder.Options))
                {
                    ancienContexte.Licences.ToList();
                    ancienContexte.Utilisateurs.ToList();
                    ancienContexte.Patients.ToList();

                    ancienContexte.Database.CloseConnection();
                    ancienContexte.Dispose();

                    // Pooled SQLite connections can keep the file open, so the pools are cleared
                    // before the file is deleted.
                    SqliteConnection.ClearAllPools();
                    GC.Collect();
                }

                // File.Delete does not throw for a missing file, so absent -shm or -wal companions
                // are fine.
                File.Delete(cheminBase);
                File.Delete(cheminBase + "-shm");
                File.Delete(cheminBase + "-wal");

                nouveauContexte = new PatientManagerContext();
                nouveauContexte.Database.EnsureCreated();

                // The old rows are read from the backup: the original file is now the new one.
                using (var source = new PatientManagerContext(new DbContextOptionsBuilder<PatientManagerContext>().UseSqlite("Data Source=" + cheminSauvegarde).Options))
                {
                    var licences = source.Licences.ToList();
                    var utilisateurs = source.Utilisateurs.ToList();
                    var patients = source.Patients.Include(p => p.Consultations).ToList();

                    // Any entries the new context tracks are detached, so SaveChanges writes only
                    // the rows added below.
                    foreach (var entree in nouveauContexte.ChangeTracker.Entries())
                    {
                        entree.State = EntityState.Detached;
                    }

                    // Id 1 is left out for licences and users. If the new database already holds a
                    // row with that key, adding it again would make SaveChanges fail. Patients are
                    // copied whole, with their consultations.
                    foreach (var licence in licences.Where(l => l.Id != 1))
                    {
                        nouveauContexte.Licences.Add(licence);
                    }

                    foreach (var utilisateur in utilisateurs.Where(u => u.Id != 1))
                    {
                        nouveauContexte.Utilisateurs.Add(utilisateur);
                    }

                    // Adding a patient also adds its loaded consultations, since Add walks the
                    // graph; their key values from the backup are kept.
                    foreach (var patient in patients)
                    {
                        nouveauContexte.Patients.Add(patient);
                    }

                    // One SaveChanges inserts every copied row; if it throws, the catch restores
                    // the backup.
                    nouveauContexte.SaveChanges();
                }

                MessageBox.Show("La base de données a été migrée vers une version chiffrée.\n\nVos données ont été préservées.", "Migration réussie", MessageBoxButton.OK, MessageBoxImage.Information);
                return nouveauContexte;
            }
            catch (Exception ex)
            {
                // The new context and its pooled connections are released first, so the restore
                // can overwrite the file. The restore is best effort. A failed copy is ignored,
                // and the error message is still shown.
                nouveauContexte?.Dispose();
                SqliteConnection.ClearAllPools();
                if (File.Exists(cheminSauvegarde))
                {
                    try
                    {
                        File.Copy(cheminSauvegarde, cheminBase, true);
                    }
                    catch
                    {
                    }
                }

                MessageBox.Show("Erreur lors de la migration de la base de données.\n\n" + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }

        /// <summary>
        /// Refreshes the licence line, the user line and the statistics buttons from the services
        /// and CurrentUser. Every exception is swallowed, so a failing query leaves the rest of the
        /// header unchanged.
        /// </summary>
        private void MettreAJourHeader()
        {
            try
            {
                var licence = _licenceService.GetLicenceActive();
                if (licence != null)
                {
                    LicenceTextBlock.Text = $"Licence valide jusqu'au : {licence.DateExpiration:dd/MM/yyyy}";
                }
                else
                {
                    LicenceTextBlock.Text = "Aucune licence active ❌";
                }

                if (CurrentUser.Instance.User != null)
                {
                    UserTextBlock.Text = "Connecté : " + CurrentUser.Instance.User.NomUtilisateur;

                    // Both statistics buttons follow the STAT licence option and are shown only
                    // while a user is logged in.
                    if (_licenceService.HasOption("STAT"))
                    {
                        BtnStatistiques.Visibility = Visibility.Visible;
                        BtnStatistiquesMetier.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        BtnStatistiques.Visibility = Visibility.Collapsed;
                        BtnStatistiquesMetier.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    UserTextBlock.Text = "Non connecté";
                    BtnStatistiques.Visibility = Visibility.Collapsed;
                    BtnStatistiquesMetier.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A new login view model is built on the current services each time, so after a database
        /// rebuild the login uses the new context.
        /// </summary>
        private void AfficherConnexion()
        {
            var connexionViewModel = new ConnexionViewModel(_authentificationService, _licenceService);
            connexionViewModel.ConnexionReussie += (s, utilisateur) =>
            {
                // The user is stored before the header refresh, which needs it for the name and
                // the statistics buttons.
                CurrentUser.Instance.User = utilisateur;
                MettreAJourHeader();

                // An admin still on the default password goes to the credential page and does not
                // reach patient search from this login.
                if (_authentificationService.EstAdminAvecMotDePasseParDefaut(utilisateur))
                {
                    MessageBox.Show("Vous utilisez les identifiants administrateur par défaut (admin / admin123).\nPour des raisons de sécurité, veuillez les modifier.", "Sécurité", MessageBoxButton.OK, MessageBoxImage.Warning);
                    AfficherChangementIdentifiantsAdmin(utilisateur);
                    return;
                }

                AfficherRecherchePatient();
            };

            var connexionView = new ConnexionView { DataContext = connexionViewModel };
            MainFrame.Navigate(connexionView);
        }

        private void AfficherChangementIdentifiantsAdmin(Utilisateur utilisateur)
        {
            // The credential page raises IdentifiantsModifies on both save and cancel, so either
            // way the user is sent back to the login page.
            var vue = new ChangerIdentifiantsAdminView(utilisateur, _authentificationService);
            vue.IdentifiantsModifies += (s, e) =>
            {
                AfficherConnexion();
            };
            MainFrame.Navigate(vue);
        }

        private void AfficherRecherchePatient()
        {
            var rechercheViewModel = new RecherchePatientViewModel(_context);
            rechercheViewModel.DemandeAjoutPatient += (s, patient) =>
            {
                AfficherEditionPatient(patient);
            };

            // The view's constructor sets its own view model, but the object initializer runs
            // after it, so rechercheViewModel is the DataContext in use and its
            // DemandeAjoutPatient handler is live.
            var rechercheView = new RecherchePatientView(_context) { DataContext = rechercheViewModel };
            // Selecting a row opens that patient through the same editing method used for adding
            // one.
            rechercheView.PatientSelectionne += AfficherEditionPatient;
            MainFrame.Navigate(rechercheView);
        }

        public void AfficherEditionPatient(Patient patient)
        {
            var patientViewModel = new PatientViewModel(_context, _licenceService, patient);
            patientViewModel.EnregistrementTermine += (s, e) =>
            {
                AfficherRecherchePatient();
            };

            var patientView = new PatientView { DataContext = patientViewModel };
            MainFrame.Navigate(patientView);
        }

        private void BtnStatistiques_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The option is checked again at click time, not only through the button's
                // visibility.
                if (!_licenceService.HasOption("STAT"))
                {
                    MessageBox.Show("Cette fonctionnalité nécessite l'option Statistiques dans votre licence.\n\nContactez votre fournisseur pour activer cette option.", "Option non disponible", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Modal dialog owned by this window and centred on it; errors while building or
                // showing it go to the message box below.
                new StatistiquesView(_context)
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                }.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors de l'ouverture des statistiques :\n" + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnStatistiquesMetier_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_licenceService.HasOption("STAT"))
                {
                    MessageBox.Show("Cette fonctionnalité nécessite l'option Statistiques dans votre licence.\n\nContactez votre fournisseur pour activer cette option.", "Option non disponible", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                new StatistiquesMetierView(_context, "GYNECO")
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                }.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors de l'ouverture des statistiques :\n" + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show("Voulez-vous vraiment vous déconnecter ?", "Déconnexion", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Clearing the user first makes the header refresh show "Non connecté" and
                    // hide both statistics buttons.
                    CurrentUser.Instance.User = null;
                    MettreAJourHeader();
                    AfficherConnexion();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur : " + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
