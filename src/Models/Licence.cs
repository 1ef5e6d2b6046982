using System;
using System.ComponentModel.DataAnnotations;

namespace PatientManager.Models
{
    /// <summary>
    /// Représente une licence du système PatientManager.
    /// </summary>
    public class Licence
    {
        /// <summary>
        /// EF finds the Utilisateur navigation with no foreign-key property and no inverse, so it
        /// adds a nullable shadow UtilisateurId column to this table. DernierControle has no
        /// initializer and stays DateTime.MinValue until it is set. EstActive starts true on every
        /// new instance.
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Clé cryptographique de la licence.
        /// </summary>
        [Required]
        public string CleLicence { get; set; } = null!;

        /// <summary>
        /// Identifiant unique du client.
        /// </summary>
        [Required]
        public string IdentifiantClient { get; set; } = null!;

        /// <summary>
        /// Date de début de validité de la licence.
        /// </summary>
        [Required]
        public DateTime DateDebut { get; set; }

        /// <summary>
        /// Date d'expiration de la licence.
        /// </summary>
        [Required]
        public DateTime DateExpiration { get; set; }

        /// <summary>
        /// Indique si la licence est actuellement active.
        /// </summary>
        public bool EstActive { get; set; } = true;

        /// <summary>
        /// Type de licence (Demo, Standard, Premium).
        /// </summary>
        public string? TypeLicence { get; set; }

        /// <summary>
        /// Informations complémentaires sur le client.
        /// </summary>
        public string? InformationsClient { get; set; }

        /// <summary>
        /// Date du dernier contrôle de la licence.
        /// </summary>
        public DateTime DernierControle { get; set; }

        /// <summary>
        /// Email du client pour notifications.
        /// </summary>
        public string? EmailClient { get; set; }

        /// <summary>
        /// Relation vers l'utilisateur
        /// </summary>
        public Utilisateur? Utilisateur { get; set; }

        /// <summary>
        /// Options spécifiques encodées en CSV (nombre de patients, modules autorisés, etc.)
        /// </summary>
        public string? OptionsCsv { get; set; }
    }
}
