using System;
using System.IO;
using Microsoft.EntityFrameworkCore;
using PatientManager.Models;
using Xunit;

// CurrentUser est un singleton partagé : les tests ne tournent pas en parallèle.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PatientManager.Tests
{
    /// <summary>
    /// Chaque test ouvre sa propre base dans un dossier temporaire.
    /// </summary>
    public static class BaseDeTest
    {
        public static string NouveauFichier()
        {
            var dossier = Path.Combine(Path.GetTempPath(), "PatientManagerTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dossier);
            return Path.Combine(dossier, "patientmanager.db");
        }

        public static PatientManagerContext Ouvrir(string chemin, string cle = null)
        {
            var connexion = "Data Source=" + chemin + (cle == null ? "" : ";Password=" + cle);
            return new PatientManagerContext(new DbContextOptionsBuilder<PatientManagerContext>().UseSqlite(connexion).Options);
        }

        public static PatientManagerContext Creer()
        {
            var context = Ouvrir(NouveauFichier());
            context.Database.EnsureCreated();
            return context;
        }

        /// <summary>
        /// Une licence active, valable un an, ajoutée comme une ligne : aucune clé n'est fabriquée.
        /// </summary>
        public static Licence AjouterLicence(PatientManagerContext context, string options)
        {
            var licence = new Licence
            {
                CleLicence = "TEST",
                IdentifiantClient = "TEST",
                DateDebut = DateTime.Now.AddDays(-1),
                DateExpiration = DateTime.Now.AddYears(1),
                EstActive = true,
                EmailClient = "cabinet@example.org",
                OptionsCsv = options
            };
            context.Licences.Add(licence);
            context.SaveChanges();
            return licence;
        }
    }
}
