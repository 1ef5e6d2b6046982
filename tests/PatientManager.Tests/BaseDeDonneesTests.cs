/*
 * Tests three database features, each on its own temporary file from BaseDeTest: the encryption
 * key derived from client.id, DatabaseMigration bringing an older schema up to date, and
 * OnlineSchemaUpdater applying migrations fetched over HTTP. The key test writes client.id into
 * the fixed folder the provider reads. It deletes the file in finally so later tests open their
 * databases without a key.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using PatientManager.Security;
using PatientManager.Services;
using Xunit;

namespace PatientManager.Tests
{
    public class BaseDeDonneesTests
    {
        [Fact]
        public void LaCleVientDeClientIdEtChiffreLaBase()
        {
            var clientId = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "client.id");
            var chemin = BaseDeTest.NouveauFichier();
            try
            {
                // The provider trims content, so the trailing newline does not change the key.
                File.WriteAllText(clientId, "CLIENT-42\n");
                var cle = DatabaseKeyProvider.GetDatabaseKey();
                Assert.False(string.IsNullOrEmpty(cle));

                // BaseDeTest.Ouvrir passes the key as Password in the connection string.
                using (var chiffre = BaseDeTest.Ouvrir(chemin, cle))
                {
                    chiffre.Database.EnsureCreated();
                }
                // Releases pooled connections so the file is no longer held open by the first
                // context when it is reopened.
                SqliteConnection.ClearAllPools();

                using (var sansCle = BaseDeTest.Ouvrir(chemin))
                {
                    // Opened without the key, the first read fails with "file is not a database",
                    // which shows the file on disk is encrypted.
                    var ex = Assert.Throws<SqliteException>(() => sansCle.Licences.Count());
                    Assert.Contains("file is not a database", ex.Message);
                }
                using (var avecCle = BaseDeTest.Ouvrir(chemin, cle))
                {
                    // With the right key the seed data is readable: one admin user and two
                    // specialities.
                    Assert.Equal("admin", avecCle.Utilisateurs.Single().NomUtilisateur);
                    Assert.Equal(2, avecCle.Specialites.Count());
                }

                // Whitespace-only content trims to empty, so the provider gives no key.
                File.WriteAllText(clientId, "  ");
                Assert.Null(DatabaseKeyProvider.GetDatabaseKey());
            }
            finally
            {
                File.Delete(clientId);
            }
            // Once client.id is deleted the provider also returns null.
            Assert.Null(DatabaseKeyProvider.GetDatabaseKey());
        }

        [Fact]
        public void LaMigrationCompleteUneBaseAncienneSansRienPerdre()
        {
            var chemin = BaseDeTest.NouveauFichier();
            using (var connexion = new SqliteConnection("Data Source=" + chemin))
            {
                connexion.Open();
                var commande = connexion.CreateCommand();
                // Builds a database the way an older version would have: only two tables, no Sexe,
                // DonneesSpecialite or EstValidee columns, no other tables and no seed rows, plus
                // one patient and one consultation.
                commande.CommandText = @"
                    CREATE TABLE Patients (Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, Nom TEXT NOT NULL, Prenom TEXT NOT NULL,
                        DateNaissance TEXT NOT NULL, Adresse TEXT NULL, Telephone TEXT NULL, Email TEXT NULL,
                        NumeroSecuriteSociale TEXT NULL, GroupeSanguin TEXT NULL, Notes TEXT NULL, DateCreation TEXT NOT NULL);
                    CREATE TABLE Consultations (Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, PatientId INTEGER NOT NULL,
                        DateConsultation TEXT NOT NULL, Motif TEXT NULL, Diagnostic TEXT NULL);
                    INSERT INTO Patients (Nom, Prenom, DateNaissance, DateCreation) VALUES ('Martin', 'Claire', '1980-05-01 00:00:00', '2024-01-01 00:00:00');
                    INSERT INTO Consultations (PatientId, DateConsultation, Motif) VALUES (1, '2024-02-01 10:00:00', 'Contrôle');";
                commande.ExecuteNonQuery();
            }
            // Releases the raw connection's pooled handle before EF Core opens the same file.
            SqliteConnection.ClearAllPools();

            using var context = BaseDeTest.Ouvrir(chemin);
            new DatabaseMigration(context).ExecuterMigrations();

            var patient = context.Patients.Include(p => p.Consultations).Single();
            Assert.Equal("Martin", patient.Nom);
            // Columns added by the migration read as null when nullable. EstValidee is NOT NULL
            // and was added with the CLR default, so it reads false.
            Assert.Null(patient.Sexe);
            Assert.Null(patient.DonneesSpecialite);
            var consultation = patient.Consultations.Single();
            Assert.Equal("Contrôle", consultation.Motif);
            Assert.False(consultation.EstValidee);
            // The migration also inserted the seed rows: 7 GYNECO fields, 3 CARDIO fields and the
            // admin user.
            Assert.Equal(7, context.ChampsSpecialite.Count(c => c.Specialite.Code == "GYNECO"));
            Assert.Equal(3, context.ChampsSpecialite.Count(c => c.Specialite.Code == "CARDIO"));
            Assert.Equal("admin", context.Utilisateurs.Single().NomUtilisateur);

            // A second run must change nothing: the schema text is identical, there is still one
            // patient, and there are still 10 fields (7 + 3).
            var schemaAvant = Schema(context);
            new DatabaseMigration(context).ExecuterMigrations();
            Assert.Equal(schemaAvant, Schema(context));
            Assert.Equal(1, context.Patients.Count());
            Assert.Equal(10, context.ChampsSpecialite.Count());
        }

        private static string Schema(PatientManager.Models.PatientManagerContext context)
        {
            // Joins every stored statement in sqlite_master, sorted by name. The column is aliased
            // Value because SqlQueryRaw<string> reads a column of that name.
            return string.Join("\n", context.Database.SqlQueryRaw<string>("SELECT sql AS Value FROM sqlite_master ORDER BY name").ToList());
        }

        [Fact]
        public async Task LaMiseAJourEnLigneAppliqueChaqueVersionUneSeuleFois()
        {
            using var context = BaseDeTest.Creer();
            var updater = new OnlineSchemaUpdater(context);

            // Binding port 0 makes the OS pick a free port. Stopping at once leaves that port with
            // nothing listening, so the first update attempt cannot connect.
            var sonde = new TcpListener(IPAddress.Loopback, 0);
            sonde.Start();
            var port = ((IPEndPoint)sonde.LocalEndpoint).Port;
            sonde.Stop();
            var url = $"http://127.0.0.1:{port}/update/version.json";

            // Serveur injoignable : rien ne change.
            await updater.TryUpdateAsync(url);
            // The unreachable server is absorbed: the call does not throw, and the one
            // SchemaVersion row still reads 0.
            Assert.Equal(0, Version(context));

            // Version 1 uses two directive lines, --ADD_COLUMN and a pipe-separated
            // --UPSERT_FIELD. Version 2 is plain SQL.
            const string json = @"{
              ""LatestVersion"": 2,
              ""Migrations"": [
                { ""Version"": 1, ""Name"": ""poids"", ""Sql"": [
                    ""--ADD_COLUMN Patients Profession TEXT"",
                    ""--UPSERT_FIELD|CARDIO|poids|Poids (kg)|Number|4|false||Poids du jour"" ] },
                { ""Version"": 2, ""Name"": ""pediatrie"", ""Sql"": [
                    ""INSERT INTO Specialites (Code, Nom, Actif) VALUES ('PEDIATRE', 'Pédiatrie', 1)"" ] }
              ]
            }";
            using var serveur = new HttpListener();
            serveur.Prefixes.Add($"http://127.0.0.1:{port}/");
            serveur.Start();
            // Answers exactly two requests with the same document, one for each TryUpdateAsync
            // call below.
            var service = Task.Run(async () =>
            {
                for (int i = 0; i < 2; i++)
                {
                    var requete = await serveur.GetContextAsync();
                    var corps = Encoding.UTF8.GetBytes(json);
                    requete.Response.ContentType = "application/json";
                    await requete.Response.OutputStream.WriteAsync(corps);
                    requete.Response.Close();
                }
            });

            // The second call receives LatestVersion 2 again, with both versions already applied.
            await updater.TryUpdateAsync(url);
            await updater.TryUpdateAsync(url);
            // Awaiting the server task confirms both requests were served and surfaces any error
            // it hit.
            await service;

            // Version 2 is stored. A single PEDIATRE row below shows version 2's INSERT ran only
            // once.
            Assert.Equal(2, Version(context));
            Assert.Contains("Profession", context.Database.SqlQueryRaw<string>("SELECT name AS Value FROM pragma_table_info('Patients')").ToList());
            // UPSERT_FIELD created field poids with label "Poids (kg)", attached to the CARDIO
            // speciality by its Id.
            var poids = context.ChampsSpecialite.Single(c => c.Code == "poids");
            Assert.Equal("Poids (kg)", poids.Libelle);
            Assert.Equal("CARDIO", context.Specialites.Single(s => s.Id == poids.SpecialiteId).Code);
            Assert.Equal(1, context.Specialites.Count(s => s.Code == "PEDIATRE"));
        }

        private static int Version(PatientManager.Models.PatientManagerContext context)
        {
            // Single throws unless SchemaVersion holds exactly one row.
            return context.Database.SqlQueryRaw<int>("SELECT Version AS Value FROM SchemaVersion").Single();
        }
    }
}
