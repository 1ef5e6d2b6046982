/*
 * Tests the patient view models against a fresh database: how search criteria combine, speciality
 * fields stored as JSON in DonneesSpecialite, the choice of speciality from licence options and
 * sex, and toggling validation of a consultation. The helper inserts each patient, with a
 * consultation only when a diagnostic is given.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using PatientManager.Models;
using PatientManager.Services;
using PatientManager.ViewModels;
using Xunit;

namespace PatientManager.Tests
{
    public class PatientTests
    {
        private static Patient AjouterPatient(PatientManagerContext context, string nom, string sexe, string diagnostic = null)
        {
            var patient = new Patient { Nom = nom, Prenom = "Test", DateNaissance = new DateTime(1980, 3, 1), Sexe = sexe };
            if (diagnostic != null)
                patient.Consultations.Add(new Consultation { DateConsultation = DateTime.Now, Diagnostic = diagnostic });
            context.Patients.Add(patient);
            context.SaveChanges();
            return patient;
        }

        [Fact]
        public void LaRechercheCombineLesCriteres()
        {
            using var context = BaseDeTest.Creer();
            var dupont = AjouterPatient(context, "Dupont", "F", "Migraine chronique");
            var durand = AjouterPatient(context, "Durand", "H", "Angine");
            var viewModel = new RecherchePatientViewModel(context);

            // With every criterion empty, search is disabled.
            Assert.False(viewModel.RechercherCommand.CanExecute(null));

            viewModel.NomRecherche = "Dur";
            viewModel.RechercherCommand.Execute(null);
            // "Dur" matches Durand but not Dupont.
            Assert.Equal(new[] { durand.Id }, viewModel.PatientsResultats.Select(p => p.Id));

            // A numeric Id takes precedence: Dupont is returned although the name filter "Dur" is
            // still set.
            viewModel.IdRecherche = dupont.Id.ToString();
            viewModel.RechercherCommand.Execute(null);
            Assert.Equal(new[] { dupont.Id }, viewModel.PatientsResultats.Select(p => p.Id));

            viewModel.IdRecherche = "abc";
            viewModel.RechercherCommand.Execute(null);
            // An Id that does not parse is ignored, so the name filter applies again.
            Assert.Equal(new[] { durand.Id }, viewModel.PatientsResultats.Select(p => p.Id));

            viewModel.IdRecherche = null;
            viewModel.NomRecherche = null;
            // The diagnostic text is trimmed and compared case-insensitively with consultation
            // diagnostics, so " migraine " finds "Migraine chronique".
            viewModel.DiagnosticRecherche = " migraine ";
            viewModel.RechercherCommand.Execute(null);
            Assert.Equal(new[] { dupont.Id }, viewModel.PatientsResultats.Select(p => p.Id));
        }

        [Fact]
        public void LesChampsGynecoSontEnregistresEnJsonEtRelus()
        {
            using var context = BaseDeTest.Creer();
            BaseDeTest.AjouterLicence(context, "GYNECO");
            var licenceService = new LicenceService(context);
            var viewModel = new PatientViewModel(context, licenceService);
            // No fields are shown until the sex is known. With option GYNECO and sex F, the seven
            // gyneco fields appear in this order.
            Assert.False(viewModel.HasChampsDynamiques);

            viewModel.Nom = "Bernard";
            viewModel.Prenom = "Julie";
            viewModel.Sexe = "F";
            Assert.True(viewModel.HasChampsDynamiques);
            Assert.Equal("🏥 Gynécologie", viewModel.TitreZoneSpecialite);
            Assert.Equal(new[] { "gestite", "parite", "age_premier_rapport", "contraception", "menopausee", "antecedents_medicaux", "antecedents_chirurgicaux" },
                         viewModel.ChampsDynamiques.Select(c => c.Code));

            // Text values go through Valeur, boolean fields through ValeurBoolean.
            viewModel.ChampsDynamiques.Single(c => c.Code == "gestite").Valeur = "2";
            viewModel.ChampsDynamiques.Single(c => c.Code == "menopausee").ValeurBoolean = true;
            var termine = false;
            viewModel.EnregistrementTermine += (s, e) => termine = true;
            Assert.True(viewModel.EnregistrerCommand.CanExecute(null));
            viewModel.EnregistrerCommand.Execute(null);
            Assert.True(termine);

            var stocke = context.Patients.AsEnumerable().Single();
            // DonneesSpecialite holds a JSON object from field code to string; the boolean is
            // stored as "true".
            var donnees = JsonSerializer.Deserialize<Dictionary<string, string>>(stocke.DonneesSpecialite);
            Assert.Equal("2", donnees["gestite"]);
            Assert.Equal("true", donnees["menopausee"]);

            // A view model opened on the stored patient reloads the values from that JSON.
            var rouvert = new PatientViewModel(context, licenceService, stocke);
            Assert.Equal("2", rouvert.ChampsDynamiques.Single(c => c.Code == "gestite").Valeur);
            Assert.True(rouvert.ChampsDynamiques.Single(c => c.Code == "menopausee").ValeurBoolean);
        }

        [Fact]
        public void LaSpecialiteDependDesOptionsEtDuSexe()
        {
            using var context = BaseDeTest.Creer();
            var homme = AjouterPatient(context, "Petit", "H");

            var sansOption = new PatientViewModel(context, new LicenceService(context), homme);
            // Without any licence option no speciality fields are offered.
            Assert.Empty(sansOption.ChampsDynamiques);

            BaseDeTest.AjouterLicence(context, "CARDIO");
            var cardio = new PatientViewModel(context, new LicenceService(context), homme);
            // With option CARDIO, this patient of sex H gets the three cardio fields.
            Assert.Equal(new[] { "tension_systolique", "tension_diastolique", "frequence_cardiaque" }, cardio.ChampsDynamiques.Select(c => c.Code));
        }

        [Fact]
        public void LaValidationDUneConsultationSeBasculeEtSEnregistre()
        {
            using var context = BaseDeTest.Creer();
            var patient = AjouterPatient(context, "Moreau", "F", "Grippe");
            var admin = new AuthentificationService(context).Authentifier("admin", "admin123");
            // Validation records the signed-in user's Id, so the singleton is set here and cleared
            // at the end.
            CurrentUser.Instance.User = admin;

            var viewModel = new PatientViewModel(context, new LicenceService(context), patient);
            // The command stays disabled until a consultation is selected.
            Assert.False(viewModel.ValiderConsultationCommand.CanExecute(null));
            viewModel.ConsultationSelectionnee = viewModel.HistoriqueConsultations.Single();

            viewModel.ValiderConsultationCommand.Execute(null);
            // A second context on the same file shows the change was written to disk, not only
            // tracked.
            using (var relecture = BaseDeTest.Ouvrir(context.Database.GetDbConnection().DataSource))
            {
                var consultation = relecture.Consultations.Single();
                Assert.True(consultation.EstValidee);
                Assert.NotNull(consultation.DateValidation);
                Assert.Equal(admin.Id, consultation.ValidePar);
            }

            // Running the command again undoes validation and clears its date and validator.
            viewModel.ValiderConsultationCommand.Execute(null);
            using (var relecture = BaseDeTest.Ouvrir(context.Database.GetDbConnection().DataSource))
            {
                var consultation = relecture.Consultations.Single();
                Assert.False(consultation.EstValidee);
                Assert.Null(consultation.DateValidation);
                Assert.Null(consultation.ValidePar);
            }

            // Resélectionnée, la même consultation reste suivie : la validation posée sur elle s'enregistre.
            viewModel.ConsultationSelectionnee = viewModel.ConsultationSelectionnee;
            viewModel.ConsultationSelectionnee.EstValidee = true;
            // The separate context confirms the direct change was saved without running the
            // command.
            using (var relecture = BaseDeTest.Ouvrir(context.Database.GetDbConnection().DataSource))
            {
                Assert.True(relecture.Consultations.Single().EstValidee);
            }
            // Clears the shared singleton so later tests start with nobody signed in.
            CurrentUser.Instance.User = null;
        }
    }
}
