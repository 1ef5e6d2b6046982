/*
 * Application user account with name, login, stored password, optional role and active flag,
 * mapped as an EF entity.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace PatientManager.Models
{
    public class Utilisateur
    {
        [Key]
        public int Id { get; set; }

        [Required]
        [MaxLength(50)]
        public string Nom { get; set; } = null!;

        [Required]
        [MaxLength(50)]
        public string Prenom { get; set; } = null!;

        [Required]
        [MaxLength(50)]
        public string NomUtilisateur { get; set; } = null!;

        [Required]
        public string MotDePasse { get; set; } = null!;

        public string? Role { get; set; }

        public bool EstActif { get; set; } = true;

        /// <summary>
        /// The default is taken when an object is created, so rows without an explicit value record
        /// local creation time.
        /// </summary>
        public DateTime DateCreation { get; set; } = DateTime.Now;
    }
}
