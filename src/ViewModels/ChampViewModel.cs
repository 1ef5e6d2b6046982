using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PatientManager.ViewModels
{
    /// <summary>
    /// Classe ViewModel pour un champ de formulaire dynamique.
    /// Chaque champ peut avoir son propre ViewModel avec des logiques particulières.
    /// </summary>
    public class ChampViewModel : INotifyPropertyChanged
    {
        private string? _valeur;

        // Métadonnées du champ
        public string Code { get; set; } = null!;
        public string Libelle { get; set; } = null!;
        /// <summary>
        /// The Is* properties compare this exactly and case-sensitively; any other value leaves all
        /// of them false.
        /// </summary>
        public string TypeChamp { get; set; } = null!; // Number, Text, Date, ComboBox, CheckBox, TextArea
        public bool Obligatoire { get; set; }
        public string[]? ValeursPossibles { get; set; } // Pour ComboBox
        public string? Aide { get; set; }

        // Valeur du champ
        public string? Valeur
        {
            get => _valeur;
            set
            {
                // Skips notifications when the value is unchanged. ValeurBoolean is derived from
                // Valeur, so it is notified as well.
                if (_valeur != value)
                {
                    _valeur = value;
                    OnPropertyChanged(nameof(Valeur));
                    OnPropertyChanged(nameof(ValeurBoolean));
                }
            }
        }

        // Liste des options pour ComboBox (issue de ValeursPossibles)
        public IEnumerable<string> OptionsList => ValeursPossibles ?? Array.Empty<string>();

        // Propriétés pour faciliter le binding selon le type de contrôle
        public bool IsNumber => TypeChamp == "Number";
        public bool IsText => TypeChamp == "Text";
        public bool IsTextArea => TypeChamp == "TextArea";
        public bool IsDate => TypeChamp == "Date";
        public bool IsComboBox => TypeChamp == "ComboBox";
        public bool IsCheckBox => TypeChamp == "CheckBox";
        /// <summary>
        /// Also true for TextArea and Date, not only Text and Number.
        /// </summary>
        public bool IsTextOrNumber => IsText || IsNumber || IsTextArea || IsDate;

        // Propriété booléenne pour CheckBox (convertit la valeur string en bool)
        public bool? ValeurBoolean
        {
            get
            {
                // Null, empty or whitespace reads as false, never null, even though the type is
                // bool?.
                if (string.IsNullOrWhiteSpace(Valeur))
                    return false;
                // bool.TryParse ignores case and surrounding whitespace; otherwise only "1" gives
                // true, so "0" or "yes" give false.
                if (bool.TryParse(Valeur, out bool result))
                    return result;
                // Si la valeur est "1" ou "true", retourner true
                return Valeur == "1" || Valeur == "true";
            }
            set
            {
                // Null, the indeterminate CheckBox state, is stored as "false".
                Valeur = value == true ? "true" : "false";
                // Raised again even when Valeur did not change.
                OnPropertyChanged(nameof(Valeur));
                OnPropertyChanged(nameof(ValeurBoolean));
            }
        }

        // Données brutes (pour garder les propriétés dynamiques si besoin)
        public Dictionary<string, object?>? DonneesBrutes { get; set; }

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
