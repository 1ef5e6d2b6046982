/*
 * Holds one field definition that belongs to a Specialite, linked through SpecialiteId and the
 * Specialite navigation property. Its data annotations mark Id as the key and put required and
 * maximum-length rules on the text columns.
 */
namespace PatientManager.Models
{
    /// <summary>
    /// Définition des champs spécifiques pour chaque spécialité (extensible)
    /// </summary>
    public class ChampSpecialite
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        public int SpecialiteId { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.MaxLength(50)]
        public string Code { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.MaxLength(100)]
        public string Libelle { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.MaxLength(20)]
        public string TypeChamp { get; set; }

        /// <summary>
        /// Ordre and Obligatoire have no annotations, so they default to 0 and false when not set.
        /// </summary>
        public int Ordre { get; set; }

        public bool Obligatoire { get; set; }

        /// <summary>
        /// ValeursPossibles and Aide are nullable and have no length limit, unlike the three
        /// required strings.
        /// </summary>
        public string? ValeursPossibles { get; set; }

        public string? Aide { get; set; }

        // Navigation property
        public virtual Specialite Specialite { get; set; }
    }
}
