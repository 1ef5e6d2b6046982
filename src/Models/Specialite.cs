using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PatientManager.Models
{
    /// <summary>
    /// Représente une spécialité médicale (ex: Gynécologie, Cardiologie)
    /// </summary>
    public class Specialite
    {
        /// <summary>
        /// The index on Code is not unique, so distinct codes depend on whatever adds rows.
        /// Deleting a specialty cascades to its Champs.
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Code unique de la spécialité (ex: GYNECO, CARDIO)
        /// </summary>
        [Required]
        [MaxLength(50)]
        public string Code { get; set; } = null!;

        /// <summary>
        /// Nom de la spécialité (ex: Gynécologie)
        /// </summary>
        [Required]
        [MaxLength(100)]
        public string Nom { get; set; } = null!;

        /// <summary>
        /// Description détaillée de la spécialité
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Indique si la spécialité est active
        /// </summary>
        public bool Actif { get; set; } = true;

        // Navigation
        public virtual ICollection<ChampSpecialite> Champs { get; set; } = new List<ChampSpecialite>();
    }
}
