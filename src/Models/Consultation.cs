/*
 * Holds one patient consultation as an Entity Framework entity, mapped through data annotations,
 * and raises change notifications for data binding. Only the EstValidee setter sends
 * notifications: a real change fires events for it and for the two computed status properties, so
 * a bound view updates label and colour together, while other properties change silently.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PatientManager.Models
{
    public class Consultation : INotifyPropertyChanged
    {
        [Key]
        public int Id { get; set; }

        [Required]
        public int PatientId { get; set; }

        [Required]
        public DateTime DateConsultation { get; set; }

        public string? Motif { get; set; }
        public string? Symptomes { get; set; }
        public string? Diagnostic { get; set; }
        public string? Traitement { get; set; }
        public string? ExamensPrescrits { get; set; }
        public string? Notes { get; set; }
        public DateTime? DateModification { get; set; }

        // ========== VALIDATION ==========
        private bool _estValidee;
        public bool EstValidee
        {
            get => _estValidee;
            set
            {
                // Assigning the same value raises no events.
                if (_estValidee != value)
                {
                    _estValidee = value;
                    OnPropertyChanged(nameof(EstValidee));
                    // StatutValidation and CouleurStatut have no setters, so only these calls
                    // refresh their bindings.
                    OnPropertyChanged(nameof(StatutValidation));
                    OnPropertyChanged(nameof(CouleurStatut));
                }
            }
        }

        public DateTime? DateValidation { get; set; }
        public int? ValidePar { get; set; }

        /// <summary>
        /// NotMapped keeps this computed display text out of the database schema.
        /// </summary>
        [NotMapped]
        public string StatutValidation => EstValidee ? "✅ Validée" : "⏳ En attente";

        [NotMapped]
        public string CouleurStatut => EstValidee ? "#27AE60" : "#E67E22";

        /// <summary>
        /// Set from local time when the object is constructed.
        /// </summary>
        public DateTime DateCreation { get; set; } = DateTime.Now;

        public virtual Patient? Patient { get; set; }
        public virtual Utilisateur? Validateur { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling member's name when no argument is passed, but the
        /// setter above passes each name explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
