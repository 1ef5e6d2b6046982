/*
 * Checks the statistics view models and the PDF export against figures the tests recompute
 * themselves with LINQ over the same seeded context. Each test builds a fresh practice through
 * CreerCabinet and disposes it with using. It then derives the expected counts, means and labels
 * from the raw rows and compares them with the view model's properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using PatientManager.Helpers;
using PatientManager.Models;
using PatientManager.Services;
using PatientManager.ViewModels;
using Xunit;

namespace PatientManager.Tests
{
    public class StatistiquesTests
    {
        /// <summary>
        /// Seeds 40 patients and saves them before asking the generator to add specialty data; the
        /// caller owns and disposes the returned context.
        /// </summary>
        private static PatientManagerContext CreerCabinet()
        {
            var context = BaseDeTest.Creer();
            context.Patients.AddRange(TestDataGenerator.GenererPatients(40));
            context.SaveChanges();
            TestDataGenerator.GenererDonneesSpecialite(context);
            return context;
        }

        [Fact]
        public void LesStatistiquesGeneralesCorrespondentAuxLignes()
        {
            using var context = CreerCabinet();
            // Consultations are loaded once, so every expected figure below comes from the same
            // list.
            var consultations = context.Consultations.ToList();
            var validees = consultations.Count(c => c.EstValidee);

            var viewModel = new StatistiquesViewModel(context);

            Assert.Equal(40, viewModel.TotalPatients);
            Assert.Equal($"{context.Patients.Count(p => p.Sexe == "H")}H / {context.Patients.Count(p => p.Sexe == "F")}F", viewModel.RepartitionHF);
            Assert.Equal(consultations.Count, viewModel.TotalConsultations);
            Assert.Equal(validees, viewModel.ConsultationsValidees);
            Assert.Equal(consultations.Count - validees, viewModel.ConsultationsEnAttente);
            // For example, 30 validated out of 40 gives 75.0; the comparison uses 6 decimal
            // places.
            Assert.Equal(validees * 100.0 / consultations.Count, viewModel.PourcentageValidation, 6);
            // The thresholds are inclusive: exactly 90 is Excellent, exactly 70 is Satisfaisant,
            // and 75 lands in the middle band.
            var statutAttendu = viewModel.PourcentageValidation >= 90 ? "✅ Excellent" : viewModel.PourcentageValidation >= 70 ? "🟡 Satisfaisant" : "🔴 À améliorer";
            Assert.Equal(statutAttendu, viewModel.StatutValidationGlobal);

            var premier = consultations.GroupBy(c => c.Diagnostic).Max(g => g.Count());
            Assert.Equal(premier, viewModel.TopDiagnostics.First().Nombre);
            Assert.Equal(consultations.Count(c => c.Diagnostic == viewModel.TopDiagnostics.First().Diagnostic), premier);
            Assert.True(viewModel.TopDiagnostics.Count <= 10);

            Assert.Equal(12, viewModel.EvolutionMensuelle.Count);
            // The window starts on the first day of the month eleven months back, which covers
            // twelve calendar months including the current one; in March it would start on 1 April
            // of the previous year.
            Assert.Equal(consultations.Count(c => c.DateConsultation >= new DateTime(DateTime.Now.AddMonths(-11).Year, DateTime.Now.AddMonths(-11).Month, 1)),
                         viewModel.EvolutionMensuelle.Sum(m => m.NombreConsultations));
        }

        [Fact]
        public void LesStatistiquesMetierLisentLesDonneesDeSpecialite()
        {
            using var context = CreerCabinet();
            // AsEnumerable moves the filtering and JSON deserialization into memory; patients with
            // null or empty specialty data are left out.
            var donnees = context.Patients.AsEnumerable()
                .Where(p => !string.IsNullOrEmpty(p.DonneesSpecialite))
                .Select(p => JsonSerializer.Deserialize<Dictionary<string, string>>(p.DonneesSpecialite))
                .ToList();
            // int.Parse throws if a stored age is not numeric, which would fail the test.
            var ages = donnees.Where(d => d.ContainsKey("age_premiers_regles")).Select(d => int.Parse(d["age_premiers_regles"])).ToList();

            var viewModel = new StatistiquesMetierViewModel(context, "GYNECO");

            Assert.Equal("Gynécologie", viewModel.NomSpecialite);
            Assert.Equal(donnees.Count, viewModel.TotalPatients);
            Assert.Equal(ages.Count, viewModel.StatsAgePremiersRegles.NombreValeurs);
            // The expected mean is rounded to one decimal to match the view model's value.
            Assert.Equal(Math.Round(ages.Average(), 1), viewModel.StatsAgePremiersRegles.Moyenne);
            Assert.Equal(ages.Count, viewModel.StatsAgePremiersRegles.Distribution.Sum(d => d.Nombre));

            var gestite = viewModel.StatistiquesChamps.Single(s => s.Code == "gestite");
            Assert.Equal(donnees.Count(d => d.ContainsKey("gestite")), gestite.Distribution.Sum(d => d.Nombre));
            Assert.NotNull(gestite.Moyenne);
            var contraception = viewModel.StatistiquesChamps.Single(s => s.Code == "contraception");
            // When no Pilule bucket exists, the expected count falls back to 0.
            Assert.Equal(donnees.Count(d => d.GetValueOrDefault("contraception") == "Pilule"), contraception.Distribution.SingleOrDefault(d => d.Valeur == "Pilule")?.Nombre ?? 0);
            var menopause = viewModel.StatistiquesChamps.Single(s => s.Code == "menopausee");
            // Order matters: Oui comes first, so index 0 below is the count of stored "true"
            // values.
            Assert.Equal(new[] { "Oui", "Non" }, menopause.Distribution.Select(d => d.Valeur));
            Assert.Equal(donnees.Count(d => d.GetValueOrDefault("menopausee") == "true"), menopause.Distribution[0].Nombre);

            Assert.Equal("ANTÉCÉDENTS MÉDICAUX", viewModel.AntecedentsMedicaux.Titre);
            // « Aucun » et les valeurs vides ne comptent pas comme antécédents.
            var avecAntecedents = donnees.Count(d => !string.IsNullOrWhiteSpace(d.GetValueOrDefault("antecedents_medicaux")) && d["antecedents_medicaux"] != "Aucun");
            // Only the text before " (" is compared, so any parenthetical suffix is ignored.
            Assert.Equal($"{avecAntecedents} patients avec antécédents", viewModel.AntecedentsMedicaux.SousTitre.Split(" (")[0]);
            Assert.Equal("ANTÉCÉDENTS CHIRURGICAUX", viewModel.AntecedentsChirurgicaux.Titre);

            // An unknown specialty code is expected to give a null name, zero patients, no field
            // statistics and no age statistics.
            var inconnu = new StatistiquesMetierViewModel(context, "INCONNU");
            Assert.Null(inconnu.NomSpecialite);
            Assert.Equal(0, inconnu.TotalPatients);
            Assert.Empty(inconnu.StatistiquesChamps);
            Assert.Null(inconnu.StatsAgePremiersRegles);
        }

        [Fact]
        public void LExportPdfEcritUnDocumentComplet()
        {
            using var context = CreerCabinet();
            var viewModel = new StatistiquesMetierViewModel(context, "GYNECO");
            // The PDF is written into the same directory as a fresh test file.
            var chemin = Path.Combine(Path.GetDirectoryName(BaseDeTest.NouveauFichier()), "statistiques.pdf");

            new PdfGenerationService().GenererPdfStatistiquesMetier(viewModel, chemin);

            // ASCII is enough to read the %PDF header and %%EOF trailer; TrimEnd tolerates a
            // trailing newline.
            var contenu = Encoding.ASCII.GetString(File.ReadAllBytes(chemin));
            Assert.StartsWith("%PDF", contenu);
            Assert.EndsWith("%%EOF", contenu.TrimEnd());
        }
    }
}
