using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PatientManager.Models
{
    /// <summary>
    /// Patient record. NomComplet and Age have no setter, so EF does not map them to columns. Age
    /// subtracts one year while this year's birthday is still to come. Born on 10 March 1990 and
    /// checked on 1 March 2025, it gives 2025 - 1990 - 1 = 34.
    /// </summary>
    public class Patient
    {
        [Key]
        public int Id { get; set; }

        [Required]
        [MaxLength(50)]
        public string Nom { get; set; } = null!;

        [Required]
        [MaxLength(50)]
        public string Prenom { get; set; } = null!;

        /// <summary>
        /// Required never rejects a DateTime, since it cannot be null. An unset value stays
        /// DateTime.MinValue.
        /// </summary>
        [Required]
        public DateTime DateNaissance { get; set; }

        [MaxLength(100)]
        public string? Adresse { get; set; }

        [MaxLength(15)]
        public string? Telephone { get; set; }

        [MaxLength(100)]
        public string? Email { get; set; }

        [MaxLength(20)]
        public string? NumeroSecuriteSociale { get; set; }

        /// <summary>
        /// Système de groupe sanguin (ABO) - pour "Groupe sanguin système ABO"
        /// </summary>
        public string? GroupeSanguin { get; set; }

        public string? Notes { get; set; }
        
        /// <summary>
        /// Date de création du dossier patient
        /// </summary>
        public DateTime DateCreation { get; set; } = DateTime.Now;
        
        /// <summary>
        /// Propriété calculée : Nom du patient (Nom + Prénom)
        /// </summary>
        public string NomComplet => $"{Nom} {Prenom}";
        
        /// <summary>
        /// Propriété calculée : Âge du patient
        /// </summary>
        public int Age => DateTime.Now.Year - DateNaissance.Year - (DateTime.Now.Date < DateNaissance.Date.AddYears(DateTime.Now.Year - DateNaissance.Year) ? 1 : 0);
        
        /// <summary>
        /// Sexe du patient (option pour correspondre à la table)
        /// </summary>
        public string? Sexe { get; set; }
        
        /// <summary>
        /// Données spécifiques à la spécialité en JSON (option pour correspondre à la table)
        /// </summary>
        public string? DonneesSpecialite { get; set; }
        
        /// <summary>
        /// Consultations du patient
        /// </summary>
        public virtual ICollection<Consultation> Consultations { get; set; } = new List<Consultation>();
    }
}
