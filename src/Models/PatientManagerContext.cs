/*
 * Entity Framework Core context for a SQLite file. It exposes the six entity sets, maps two
 * cascading relations and their indexes, and seeds one admin user, one inactive demo licence, two
 * specialities and ten speciality fields. The constructor used decides whether OnConfiguring
 * chooses the database: the parameterless one lets it build the connection, and the other two
 * leave that to the caller. Seed rows are part of the model, so migrations or EnsureCreated insert
 * them, and migrations pick up any change to their values.
 */
using Microsoft.EntityFrameworkCore;
using PatientManager.Security;
using System;

namespace PatientManager.Models
{
    public class PatientManagerContext : DbContext
    {
        /// <summary>
        /// When true, OnConfiguring returns at once, so the provider has to come from options given
        /// to the base DbContext.
        /// </summary>
        private readonly bool _skipConfig;

        /// <summary>
        /// Passes false, so OnConfiguring builds the SQLite connection itself.
        /// </summary>
        public PatientManagerContext() : this(false) { }
        
        /// <summary>
        /// With true, this class sets no provider, because no options reach the base constructor
        /// either.
        /// </summary>
        public PatientManagerContext(bool skipConfig)
        {
            _skipConfig = skipConfig;
        }
        
        /// <summary>
        /// The caller's options fully decide the provider, and the flag stops OnConfiguring from
        /// adding a second one.
        /// </summary>
        public PatientManagerContext(DbContextOptions<PatientManagerContext> options) : base(options) 
        {
            _skipConfig = true; // Quand les options sont fournies explicitement, ne pas configurer
        }

        /// <summary>
        /// By EF Core convention each table takes the DbSet property name, so ChampSpecialite rows
        /// go to a table named ChampsSpecialite.
        /// </summary>
        public DbSet<Patient> Patients { get; set; } = null!;
        public DbSet<Utilisateur> Utilisateurs { get; set; } = null!;
        public DbSet<Licence> Licences { get; set; } = null!;
        public DbSet<Consultation> Consultations { get; set; } = null!;
        public DbSet<Specialite> Specialites { get; set; } = null!;
        public DbSet<ChampSpecialite> ChampsSpecialite { get; set; } = null!;

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // This is checked before IsConfigured, so with the flag set nothing is added even when
            // the options are empty.
            if (_skipConfig) return;
            
            // IsConfigured is true once a provider was set through options, and in that case the
            // built-in connection is not applied.
            if (!optionsBuilder.IsConfigured)
            {
                var secureKey = DatabaseKeyProvider.GetDatabaseKey();
                // Any non-empty key selects the keyed connection. A null or empty key falls
                // through to the plain one.
                if (!string.IsNullOrEmpty(secureKey))
                {
                    // The key goes into the connection string's Password keyword. The file name is
                    // relative, so the database location follows the process working directory.
                    optionsBuilder.UseSqlite($"Data Source=patientmanager.db;Password={secureKey}");
                }
                else
                {
                    // This uses the same file name as the keyed branch, so both open the same
                    // file, one with a password and one without.
                    optionsBuilder.UseSqlite("Data Source=patientmanager.db");
                }
            }
        }

        /// <summary>
        /// Seeded fields are ordered per speciality through Ordre. For speciality 1 that runs from
        /// 1 to 7, with the two history TextArea fields after the menopause CheckBox at 5. For
        /// speciality 2 it runs from 1 to 3. The ComboBox choices are one string separated by
        /// semicolons.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Called first so that any model setup from DbContext runs before the mappings below.
            base.OnModelCreating(modelBuilder);
            
            // Configuration des relations Consultation-Patient
            modelBuilder.Entity<Consultation>()
                .HasOne(c => c.Patient)
                .WithMany(p => p.Consultations)
                .HasForeignKey(c => c.PatientId)
                .OnDelete(DeleteBehavior.Cascade);
                
            // Index pour améliorer les performances des recherches
            modelBuilder.Entity<Consultation>()
                .HasIndex(c => c.PatientId);
                
            // None of these indexes calls IsUnique, so duplicate dates, codes or orders are still
            // allowed. They only speed up lookups and sorting.
            modelBuilder.Entity<Consultation>()
                .HasIndex(c => c.DateConsultation);
            
            // Configuration des relations Specialite-ChampSpecialite
            modelBuilder.Entity<ChampSpecialite>()
                .HasOne(c => c.Specialite)
                .WithMany(s => s.Champs)
                .HasForeignKey(c => c.SpecialiteId)
                .OnDelete(DeleteBehavior.Cascade);
                
            // Index pour la table ChampSpecialite
            modelBuilder.Entity<ChampSpecialite>()
                .HasIndex(c => c.Code);
                
            // The foreign key column gets its own index, which matches the PatientId index on
            // Consultation.
            modelBuilder.Entity<ChampSpecialite>()
                .HasIndex(c => c.SpecialiteId);
                
            // Ordre is indexed for the whole table, not per speciality, so equal Ordre values
            // under different specialities are normal.
            modelBuilder.Entity<ChampSpecialite>()
                .HasIndex(c => c.Ordre);
            
            // Index pour la table Specialite
            modelBuilder.Entity<Specialite>()
                .HasIndex(s => s.Code);
                
            // The index on the Actif flag serves queries that select active specialities.
            modelBuilder.Entity<Specialite>()
                .HasIndex(s => s.Actif);
            
            // HasData needs explicit keys and fixed values. DateCreation is given explicitly
            // because the property's default of DateTime.Now would change on every model build,
            // and migrations would then see a changed seed row. MotDePasse is stored exactly as
            // written here.
            modelBuilder.Entity<Utilisateur>().HasData(
                new Utilisateur
                {
                    Id = 1,
                    Nom = "Admin",
                    Prenom = "System",
                    NomUtilisateur = "admin",
                    MotDePasse = "AQAAAAIAAYagAAAAEDqt/wH3oDSmZaezaQJedFggXdV8v8T5x5h98PKo2DINGjyC0SuN59kDsvd7JroYCw==",
                    Role = "Admin",
                    EstActif = true,
                    DateCreation = new DateTime(2025, 1, 1)
                }
            );
            
            // The demo licence is seeded with EstActive false and expires two days after it
            // starts. EmailClient is an empty string, not null, and the Utilisateur navigation is
            // left unset.
            modelBuilder.Entity<Licence>().HasData(
                new Licence
                {
                    Id = 1,
                    CleLicence = "DEMO-INITIAL-LICENCE",
                    IdentifiantClient = "DEMO",
                    DateDebut = new DateTime(2025, 1, 1),
                    DateExpiration = new DateTime(2025, 1, 3),
                    EstActive = false,
                    TypeLicence = "Demo",
                    InformationsClient = "Installation initiale",
                    DernierControle = new DateTime(2025, 1, 1),
                    EmailClient = ""
                }
            );
            
            // Ajout des spécialités de base
            modelBuilder.Entity<Specialite>().HasData(
                new Specialite 
                { 
                    Id = 1, 
                    Code = "GYNECO", 
                    Nom = "Gynécologie", 
                    Description = "Médecine de la femme", 
                    Actif = true 
                },
                new Specialite 
                { 
                    Id = 2, 
                    Code = "CARDIO", 
                    Nom = "Cardiologie", 
                    Description = "Médecine du cœur", 
                    Actif = true 
                }
            );
            
            // Ajout des champs pour la Gynécologie
            modelBuilder.Entity<ChampSpecialite>().HasData(
                new ChampSpecialite
                {
                    Id = 1,
                    SpecialiteId = 1,
                    Code = "gestite",
                    Libelle = "Gestité (nombre de grossesses)",
                    TypeChamp = "Number",
                    Ordre = 1,
                    Obligatoire = false
                },
                new ChampSpecialite
                {
                    Id = 2,
                    SpecialiteId = 1,
                    Code = "parite",
                    Libelle = "Parité (nombre d'accouchements)",
                    TypeChamp = "Number",
                    Ordre = 2,
                    Obligatoire = false
                },
                new ChampSpecialite
                {
                    Id = 3,
                    SpecialiteId = 1,
                    Code = "age_premier_rapport",
                    Libelle = "Âge du premier rapport sexuel",
                    TypeChamp = "Number",
                    Ordre = 3,
                    Obligatoire = false
                },
                new ChampSpecialite
                {
                    Id = 4,
                    SpecialiteId = 1,
                    Code = "contraception",
                    Libelle = "Méthode contraceptive",
                    TypeChamp = "ComboBox",
                    Ordre = 4,
                    Obligatoire = false,
                    ValeursPossibles = "Aucune;Pilule;Stérilet;Implant;Préservatif"
                },
                new ChampSpecialite
                {
                    Id = 5,
                    SpecialiteId = 1,
                    Code = "menopausee",
                    Libelle = "Ménopausée",
                    TypeChamp = "CheckBox",
                    Ordre = 5,
                    Obligatoire = false
                }
            );
            
            // Ajout des champs pour la Cardiologie
            modelBuilder.Entity<ChampSpecialite>().HasData(
                new ChampSpecialite
                {
                    Id = 6,
                    SpecialiteId = 2,
                    Code = "tension_systolique",
                    Libelle = "Tension artérielle systolique (mmHg)",
                    TypeChamp = "Number",
                    Ordre = 1,
                    Obligatoire = false
                },
                new ChampSpecialite
                {
                    Id = 7,
                    SpecialiteId = 2,
                    Code = "tension_diastolique",
                    Libelle = "Tension artérielle diastolique (mmHg)",
                    TypeChamp = "Number",
                    Ordre = 2,
                    Obligatoire = false
                },
                new ChampSpecialite
                {
                    Id = 8,
                    SpecialiteId = 2,
                    Code = "frequence_cardiaque",
                    Libelle = "Fréquence cardiaque (bpm)",
                    TypeChamp = "Number",
                    Ordre = 3,
                    Obligatoire = false
                }
            );
            
            // Ajout des champs d'antécédents
            modelBuilder.Entity<ChampSpecialite>().HasData(
                new ChampSpecialite
                {
                    Id = 9,
                    SpecialiteId = 1,
                    Code = "antecedents_medicaux",
                    Libelle = "Antécédents médicaux",
                    TypeChamp = "TextArea",
                    Ordre = 6,
                    Obligatoire = false,
                    Aide = "Maladies chroniques, allergies, traitements en cours..."
                },
                new ChampSpecialite
                {
                    Id = 10,
                    SpecialiteId = 1,
                    Code = "antecedents_chirurgicaux",
                    Libelle = "Antécédents chirurgicaux",
                    TypeChamp = "TextArea",
                    Ordre = 7,
                    Obligatoire = false,
                    Aide = "Interventions chirurgicales antérieures"
                }
            );
        }
    }
}
