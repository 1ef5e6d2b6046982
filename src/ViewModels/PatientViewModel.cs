/*
 * Backs a patient edit form: it wraps one Patient entity, exposes its fields and the fields of the
 * selected consultation as bindable pass-through properties, and saves both through one shared EF
 * Core context. The constructor sets Patient first and then loads the consultation history and the
 * specialty fields, because both loads read Patient. The specialty comes from the licence options
 * and the patient's sex. Its field definitions come from the database, and each field's value
 * lives in a JSON dictionary kept in Patient.DonneesSpecialite. Commands lead to the Executer
 * methods. EnregistrementTermine is raised after a successful patient save or a cancel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using PatientManager.Models;
using PatientManager.Services;
using PatientManager.Commands;

namespace PatientManager.ViewModels
{
    public class PatientViewModel : ViewModelBase
    {
        /// <summary>
        /// Every load and save goes through this one context, so each SaveChanges call here writes
        /// every change the context is tracking, not only the entity the calling method touched.
        /// </summary>
        private readonly PatientManagerContext _context;
        private readonly LicenceService _licenceService;
        private Patient _patient;
        private string _message;
        private Consultation _consultationSelectionnee;
        private ObservableCollection<Consultation> _historiqueConsultations;
        /// <summary>
        /// Created in the constructor rather than passed in, and used only by the two print
        /// commands.
        /// </summary>
        private readonly PrintingService _printingService;
        /// <summary>
        /// Replaced with a new collection each time ChargerChampsSpecialite runs, never cleared in
        /// place.
        /// </summary>
        private ObservableCollection<ChampViewModel> _champsDynamiques;
        private string _titreZoneSpecialite;

        public ObservableCollection<ChampViewModel> ChampsDynamiques
        {
            get => _champsDynamiques;
            set => SetProperty(ref _champsDynamiques, value);
        }

        public string TitreZoneSpecialite
        {
            get => _titreZoneSpecialite;
            set => SetProperty(ref _titreZoneSpecialite, value);
        }

        // Propriété calculée pour savoir s'il y a des champs dynamiques
        public bool HasChampsDynamiques => ChampsDynamiques?.Any() == true;

        public Patient Patient
        {
            get => _patient;
            set => SetProperty(ref _patient, value);
        }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public ObservableCollection<Consultation> HistoriqueConsultations
        {
            get => _historiqueConsultations;
            set => SetProperty(ref _historiqueConsultations, value);
        }

        public Consultation ConsultationSelectionnee
        {
            get => _consultationSelectionnee;
            set
            {
                // Désabonner l'ancienne consultation
                if (_consultationSelectionnee != null && !Equals(_consultationSelectionnee, value))
                {
                    // The old consultation is unsubscribed first when it is replaced, so its
                    // validation changes no longer trigger saves through this view model.
                    _consultationSelectionnee.PropertyChanged -= Consultation_PropertyChanged;
                }

                // The dependent notifications and the new subscription run only when SetProperty
                // reports a change, so the handler is attached once for each real change of
                // selection.
                if (SetProperty(ref _consultationSelectionnee, value))
                {
                    // Notifier AConsultationSelectionnee aussi
                    OnPropertyChanged(nameof(AConsultationSelectionnee));
                    // These pass-through properties read straight from the selected consultation
                    // and have no backing field of their own, so they must be raised again here or
                    // the form keeps showing the previous consultation's values.
                    OnPropertyChanged(nameof(DateConsultation));
                    OnPropertyChanged(nameof(MotifConsultation));
                    OnPropertyChanged(nameof(SymptomesConsultation));
                    OnPropertyChanged(nameof(DiagnosticConsultation));
                    OnPropertyChanged(nameof(TraitementConsultation));
                    OnPropertyChanged(nameof(ExamensConsultation));
                    OnPropertyChanged(nameof(NotesConsultation));

                    // S'abonner à la nouvelle consultation
                    if (_consultationSelectionnee != null)
                    {
                        _consultationSelectionnee.PropertyChanged += Consultation_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only to changes of EstValidee on the selected consultation. It stamps or clears
        /// the validation date and validating user, sets the status message and saves through the
        /// shared context.
        /// </summary>
        private void Consultation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Consultation.EstValidee))
            {
                // Si la validation change, on met à jour la date de validation
                var consultation = sender as Consultation;
                if (consultation != null)
                {
                    if (consultation.EstValidee)
                    {
                        consultation.DateValidation = DateTime.Now;
                        // Stays null when no user is stored in CurrentUser, because of the ?.
                        // access.
                        consultation.ValidePar = CurrentUser.Instance.User?.Id;
                        this.Message = "Consultation validée ✅";
                    }
                    else
                    {
                        consultation.DateValidation = null;
                        consultation.ValidePar = null;
                        this.Message = "Consultation dévalidée ⏳";
                    }

                    // Sauvegarde dans la base
                    _context.SaveChanges();

                    // Notifier l'UI pour rafraîchir
                    OnPropertyChanged(nameof(ConsultationSelectionnee));
                    OnPropertyChanged(nameof(HistoriqueConsultations));
                }
            }
        }
        /// <summary>
        /// Acts only on consultations that already have a key, since Id 0 means not yet saved.
        /// Update marks the whole entity as modified, and any save error is shown in a message box
        /// instead of being thrown.
        /// </summary>
        private void GererChangementValidation(Consultation consultation)
        {
            if (consultation != null && consultation.Id > 0)
            {
                try
                {
                    _context.Consultations.Update(consultation);
                    _context.SaveChanges();
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Erreur lors de la sauvegarde : {ex.Message}", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Serves as the CanExecute condition for the consultation commands built in the
        /// constructor.
        /// </summary>
        public bool AConsultationSelectionnee => ConsultationSelectionnee != null;

        // Liste statique des groupes sanguins
        public ObservableCollection<string> GroupesSanguins { get; } = new ObservableCollection<string>
        {
            "A+", "A-", "B+", "B-", "AB+", "AB-", "O+", "O-"
        };

        // Commandes
        public ICommand EnregistrerCommand { get; }
        public ICommand AnnulerCommand { get; }
        public ICommand NouvelleConsultationCommand { get; }
        public ICommand EnregistrerConsultationCommand { get; }
        public ICommand SupprimerConsultationCommand { get; }
        public ICommand ImprimerCompteRenduCommand { get; }
        public ICommand ImprimerOrdonnanceCommand { get; }
        public ICommand ValiderConsultationCommand { get; }

        /// <summary>
        /// Raised by both ExecuterEnregistrer, only on success, and ExecuterAnnuler. Listeners
        /// cannot tell a save from a cancel by the event alone.
        /// </summary>
        public event EventHandler EnregistrementTermine;

        public PatientViewModel(PatientManagerContext context, LicenceService licenceService, Patient patient = null)
        {
            _context = context;
            _printingService = new PrintingService();

            _licenceService = licenceService;

            // A null patient means a new record, and it gets a birth date thirty years before the
            // current moment. Its Id is 0, which later turns off consultation loading and
            // consultation creation.
            Patient = patient ?? new Patient
            {
                DateNaissance = DateTime.Now.AddYears(-30) // Valeur par défaut
            };

            // Définition des commandes
            EnregistrerCommand = new RelayCommand(_ => ExecuterEnregistrer(), _ => PeutExecuterEnregistrer());
            // No CanExecute delegate is given, so cancel has no enabling condition.
            AnnulerCommand = new RelayCommand(_ => ExecuterAnnuler());

            NouvelleConsultationCommand = new RelayCommand(_ => ExecuterNouvelleConsultation());
            // These four commands are enabled only while a consultation is selected.
            EnregistrerConsultationCommand = new RelayCommand(_ => ExecuterEnregistrerConsultation(), _ => AConsultationSelectionnee);
            SupprimerConsultationCommand = new RelayCommand(_ => ExecuterSupprimerConsultation(), _ => AConsultationSelectionnee);
            ImprimerCompteRenduCommand = new RelayCommand(_ => ExecuterImprimerCompteRendu(), _ => AConsultationSelectionnee);
            ImprimerOrdonnanceCommand = new RelayCommand(_  => ExecuterImprimerOrdonnance(), _ => AConsultationSelectionnee);
            ValiderConsultationCommand = new RelayCommand(
    _ => ExecuterToggleValidation(),
    _ => ConsultationSelectionnee != null
);
            // Must run after Patient is assigned, because both loaders read Patient.Id,
            // Patient.Sexe and Patient.DonneesSpecialite.
            ChargerConsultations();
            ChargerChampsSpecialite();
        }
        private void ChargerChampsSpecialite()
        {
            // The collection is replaced on each call, which drops the previous field view models
            // and their handlers. The title and HasChampsDynamiques are reset here too, so the
            // early returns below leave no stale specialty panel.
            ChampsDynamiques = new ObservableCollection<ChampViewModel>();
            TitreZoneSpecialite = null;
            // HasChampsDynamiques is computed, and neither the ChampsDynamiques setter nor Add
            // raises it, so it is raised by hand here and again after the loop.
            OnPropertyChanged(nameof(HasChampsDynamiques));

            string specialiteCode = DeterminerSpecialite();
            if (string.IsNullOrEmpty(specialiteCode))
                return;

            // Include loads the field definitions in the same query. Only an active specialty
            // whose code matches is used, and none found leaves the panel empty.
            var specialite = _context.Specialites
                .Include(s => s.Champs)
                .FirstOrDefault(s => s.Code == specialiteCode && s.Actif);

            if (specialite == null)
                return;

            TitreZoneSpecialite = $"🏥 {specialite.Nom}";

            // Récupérer les valeurs existantes du patient
            var valeursExistantes = ChargerValeursPatient();

            // Créer les ViewModels pour chaque champ
            foreach (var champ in specialite.Champs.OrderBy(c => c.Ordre))
            {
                // A null code becomes an empty key and spaces are trimmed, which matches how
                // ChargerValeursPatient trims its keys. With its case-insensitive lookup, a
                // definition code " TA " finds a stored key "ta".
                var champKey = (champ.Code ?? "").Trim();

                // ValeursPossibles splits on ';' and drops empty entries, so "Oui;;Non;" gives
                // ["Oui","Non"], while a null definition stays null.
                var champVM = new ChampViewModel
                {
                    Code = champKey,
                    Libelle = champ.Libelle,
                    TypeChamp = champ.TypeChamp,
                    Obligatoire = champ.Obligatoire,
                    Aide = champ.Aide,
                    ValeursPossibles = champ.ValeursPossibles?.Split(';', StringSplitOptions.RemoveEmptyEntries),
                    Valeur = valeursExistantes.TryGetValue(champKey, out var val) ? val : null
                };

                // S'abonner aux changements pour sauvegarder
                champVM.PropertyChanged += (s, e) =>
                {
                    // Only edits to Valeur are written back. The lambda captures this champVM, so
                    // each field saves under its own code.
                    if (e.PropertyName == nameof(ChampViewModel.Valeur))
                    {
                        SauvegarderValeurChamp(champVM.Code, champVM.Valeur);
                    }
                };

                ChampsDynamiques.Add(champVM);
            }
            OnPropertyChanged(nameof(HasChampsDynamiques));
        }
        /// <summary>
        /// The first matching option wins, in a fixed order. A licence with GYNECO and CARDIO gives
        /// GYNECO for a patient whose Sexe is exactly "F" and CARDIO for anyone else. With none of
        /// the three options, the result is null and no panel is shown.
        /// </summary>
        private string DeterminerSpecialite()
        {
            if (_licenceService.HasOption("GYNECO") && Patient.Sexe == "F")
                return "GYNECO";
            if (_licenceService.HasOption("CARDIO"))
                return "CARDIO";
            if (_licenceService.HasOption("PEDIATRE"))
                return "PEDIATRE";
            return null;
        }

        /// <summary>
        /// Returns the stored specialty values with trimmed keys compared without regard to case.
        /// An empty or whitespace string, a JSON null, or any failure gives an empty dictionary.
        /// </summary>
        private Dictionary<string, string> ChargerValeursPatient()
        {
            if (string.IsNullOrWhiteSpace(Patient.DonneesSpecialite))
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                // JSON whose values are not strings fails here and lands in the catch, which
                // returns an empty dictionary.
                var dict = JsonSerializer.Deserialize<Dictionary<string, string>>(Patient.DonneesSpecialite)
                           ?? new Dictionary<string, string>();

                // Keys that become equal after trimming and case folding, such as "ta" and " TA",
                // make ToDictionary throw, and the catch then returns an empty dictionary.
                return dict.ToDictionary(kv => (kv.Key ?? "").Trim(), kv => kv.Value, StringComparer.OrdinalIgnoreCase);
            }
            catch
            {
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
        }


        /// <summary>
        /// Reads the stored JSON again on every edit and merges the one value into it. A blank
        /// value removes the key. The result is only assigned to Patient.DonneesSpecialite and
        /// reaches the database with a later SaveChanges.
        /// </summary>
        private void SauvegarderValeurChamp(string code, string valeur)
        {
            var valeurs = ChargerValeursPatient();
            if (string.IsNullOrWhiteSpace(valeur))
                valeurs.Remove(code);
            else
                valeurs[code] = valeur;

            // Once the last value is removed, the property becomes null rather than an empty JSON
            // object, which keeps it in line with the blank-input check in ChargerValeursPatient.
            Patient.DonneesSpecialite = valeurs.Any() 
                ? JsonSerializer.Serialize(valeurs) 
                : null;
        }
        private void ExecuterToggleValidation()
        {
            if (ConsultationSelectionnee == null)
                return;

            // If Consultation raises PropertyChanged for EstValidee, the handler subscribed in the
            // setter runs inside this assignment and stamps and saves first. The lines below then
            // set the same fields and save again.
            ConsultationSelectionnee.EstValidee = !ConsultationSelectionnee.EstValidee;

            if (ConsultationSelectionnee.EstValidee)
            {
                ConsultationSelectionnee.DateValidation = DateTime.Now;
                ConsultationSelectionnee.ValidePar = CurrentUser.Instance.User?.Id;
                Message = "Consultation validée ✅";
            }
            else
            {
                ConsultationSelectionnee.DateValidation = null;
                ConsultationSelectionnee.ValidePar = null;
                Message = "Consultation dévalidée ⏳";
            }

            // Saves the toggled state together with any other pending changes the context tracks.
            _context.SaveChanges();
            OnPropertyChanged(nameof(ConsultationSelectionnee));
            OnPropertyChanged(nameof(HistoriqueConsultations));
        }
        private void ExecuterNouvelleConsultation()
        {
            // A consultation needs the patient's key for PatientId, so an unsaved patient (Id 0)
            // is refused with a message box.
            if (Patient.Id == 0)
            {
                MessageBox.Show("Veuillez d'abord enregistrer le patient avant d'ajouter une consultation.", 
                    "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var nouvelleConsultation = new Consultation
            {
                PatientId = Patient.Id,
                DateConsultation = DateTime.Now,
                EstValidee = false
            };

            if (HistoriqueConsultations == null)
                HistoriqueConsultations = new ObservableCollection<Consultation>();

            // Ne pas insérer la même instance plusieurs fois
            if (!HistoriqueConsultations.Contains(nouvelleConsultation))
            {
                // Put at index 0 to match the newest-first order from ChargerConsultations. The
                // consultation is only in memory until ExecuterEnregistrerConsultation adds it to
                // the context.
                HistoriqueConsultations.Insert(0, nouvelleConsultation);
            }

            // Going through the setter subscribes the validation handler and refreshes the
            // consultation pass-through properties.
            ConsultationSelectionnee = nouvelleConsultation;
            OnPropertyChanged(nameof(AConsultationSelectionnee));
        }

        private void ExecuterEnregistrerConsultation()
        {
            try
            {
                // Id 0 is treated as not yet saved: it gets a creation date and is added. A
                // consultation with a key gets a modification date and is marked updated.
                if (ConsultationSelectionnee.Id == 0)
                {
                    ConsultationSelectionnee.DateCreation = DateTime.Now;
                    _context.Consultations.Add(ConsultationSelectionnee);
                    if (!HistoriqueConsultations.Contains(ConsultationSelectionnee))
                        HistoriqueConsultations.Insert(0, ConsultationSelectionnee);
                }
                else
                {
                    ConsultationSelectionnee.DateModification = DateTime.Now;
                    _context.Consultations.Update(ConsultationSelectionnee);
                }

                _context.SaveChanges();
                var statutValidation = ConsultationSelectionnee.EstValidee ? "validée ✅" : "en attente ⏳";
                // Reports whether the saved consultation is validated or pending. On failure the
                // catch shows a message box and Message keeps its earlier text.
                this.Message = $"Consultation enregistrée avec succès ({statutValidation}).";                OnPropertyChanged(nameof(HistoriqueConsultations));
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erreur lors de l'enregistrement de la consultation : {ex.Message}", 
                    "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExecuterSupprimerConsultation()
        {
            if (ConsultationSelectionnee == null)
                return;

            var resultat = MessageBox.Show("Êtes-vous sûr de vouloir supprimer cette consultation ?", 
                "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (resultat == MessageBoxResult.Yes)
            {
                try
                {
                    // Only a consultation with a key is deleted in the database. One that was
                    // never saved is only removed from the list.
                    if (ConsultationSelectionnee.Id > 0)
                    {
                        _context.Consultations.Remove(ConsultationSelectionnee);
                        _context.SaveChanges();
                    }

                    HistoriqueConsultations.Remove(ConsultationSelectionnee);
                    // Clearing the selection through the setter detaches the validation handler
                    // and turns off the commands that need a selection.
                    ConsultationSelectionnee = null;
                    Message = "Consultation supprimée avec succès.";
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Erreur lors de la suppression : {ex.Message}", 
                        "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void ExecuterImprimerCompteRendu()
        {
            // Passes the current patient and selected consultation. The command's CanExecute keeps
            // this from running with no selection.
            _printingService.ImprimerCompteRendu(Patient, ConsultationSelectionnee);
        }

        private void ExecuterImprimerOrdonnance()
        {
            _printingService.ImprimerOrdonnance(Patient, ConsultationSelectionnee);
        }
      
        private void ChargerConsultations()
        {
            // A patient with no key has no history to query, so an empty collection is used
            // instead. HistoriqueConsultations is therefore never null once the constructor has
            // run.
            if (Patient.Id > 0)
            {
                var consultations = _context.Consultations
                    .Where(c => c.PatientId == Patient.Id)
                    .OrderByDescending(c => c.DateConsultation)
                    .ToList();

                HistoriqueConsultations = new ObservableCollection<Consultation>(consultations);
            }
            else
            {
                HistoriqueConsultations = new ObservableCollection<Consultation>();
            }
        }
        // --- Propriétés Patient ---

        public string Nom
        {
            // These patient properties read and write the wrapped entity directly and raise their
            // own name only when the value really changes. A later Patient swap does not refresh
            // them.
            get => Patient.Nom;
            set
            {
                if (Patient.Nom != value)
                {
                    Patient.Nom = value;
                    OnPropertyChanged(nameof(Nom));
                }
            }
        }

        public string Prenom
        {
            get => Patient.Prenom;
            set
            {
                if (Patient.Prenom != value)
                {
                    Patient.Prenom = value;
                    OnPropertyChanged(nameof(Prenom));
                }
            }
        }

        public DateTime DateNaissance
        {
            get => Patient.DateNaissance;
            set
            {
                if (Patient.DateNaissance != value)
                {
                    Patient.DateNaissance = value;
                    OnPropertyChanged(nameof(DateNaissance));
                }
            }
        }

        public string Adresse
        {
            get => Patient.Adresse;
            set
            {
                if (Patient.Adresse != value)
                {
                    Patient.Adresse = value;
                    OnPropertyChanged(nameof(Adresse));
                }
            }
        }

        public string Telephone
        {
            get => Patient.Telephone;
            set
            {
                if (Patient.Telephone != value)
                {
                    Patient.Telephone = value;
                    OnPropertyChanged(nameof(Telephone));
                }
            }
        }

        public string Email
        {
            get => Patient.Email;
            set
            {
                if (Patient.Email != value)
                {
                    Patient.Email = value;
                    OnPropertyChanged(nameof(Email));
                }
            }
        }

        public string NumeroSecuriteSociale
        {
            get => Patient.NumeroSecuriteSociale;
            set
            {
                if (Patient.NumeroSecuriteSociale != value)
                {
                    Patient.NumeroSecuriteSociale = value;
                    OnPropertyChanged(nameof(NumeroSecuriteSociale));
                }
            }
        }

        public string GroupeSanguin
        {
            get => Patient.GroupeSanguin;
            set
            {
                if (Patient.GroupeSanguin != value)
                {
                    Patient.GroupeSanguin = value;
                    OnPropertyChanged(nameof(GroupeSanguin));
                }
            }
        }

        public string Notes
        {
            get => Patient.Notes;
            set
            {
                if (Patient.Notes != value)
                {
                    Patient.Notes = value;
                    OnPropertyChanged(nameof(Notes));
                }
            }
        }
        /// <summary>
        /// Sexe feeds DeterminerSpecialite, so a change reloads the specialty panel. With only the
        /// GYNECO option, switching from "F" to "M" empties the panel, while the stored values stay
        /// in DonneesSpecialite.
        /// </summary>
        public string Sexe
        {
            get => Patient.Sexe;
            set
            {
                if (Patient.Sexe != value)
                {
                    Patient.Sexe = value;
                    OnPropertyChanged(nameof(Sexe));
                    ChargerChampsSpecialite(); // recharger les champs spécifiques (ex. gynéco si F)
                }
            }
        }

        private bool PeutExecuterEnregistrer()
        {
            // IsNullOrEmpty lets whitespace-only names through, so "  " counts as filled in.
            return !string.IsNullOrEmpty(Nom) && !string.IsNullOrEmpty(Prenom);
        }

        private void ExecuterEnregistrer()
        {
            try
            {
                // Id 0 means a new patient to add, and any other Id marks the existing entity as
                // updated.
                if (Patient.Id == 0)
                {
                    _context.Patients.Add(Patient);
                }
                else
                {
                    _context.Patients.Update(Patient);
                }

                _context.SaveChanges();
                Message = "Patient enregistré avec succès.";
                // Reloads the specialty fields after the save so the panel reflects the saved
                // patient, including any change of Sexe.
                ChargerChampsSpecialite();
                EnregistrementTermine?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // On failure the error is shown in Message and EnregistrementTermine is not
                // raised, so the form stays open for correction.
                Message = $"Erreur lors de l'enregistrement : {ex.Message}";
            }
        }

        private void ExecuterAnnuler()
        {
            // Raises the same event as a save without calling SaveChanges. Edits already written
            // into Patient stay on that object.
            EnregistrementTermine?.Invoke(this, EventArgs.Empty);
        }

        // --- Propriétés Consultation ---

        public DateTime DateConsultation
        {
            // With nothing selected, the getter shows the current time and the setter ignores the
            // write, so the form can stay bound at all times.
            get => ConsultationSelectionnee?.DateConsultation ?? DateTime.Now;
            set
            {
                if (ConsultationSelectionnee != null)
                {
                    ConsultationSelectionnee.DateConsultation = value;
                    OnPropertyChanged(nameof(DateConsultation));
                }
            }
        }

        public string MotifConsultation
        {
            // The text pass-through properties show an empty string when nothing is selected or
            // the field is null, and they ignore writes while nothing is selected.
            get => ConsultationSelectionnee?.Motif ?? string.Empty;
            set
            {
                if (ConsultationSelectionnee != null)
                {
                    ConsultationSelectionnee.Motif = value;
                    OnPropertyChanged(nameof(MotifConsultation));
                }
            }
        }

        public string SymptomesConsultation
        {
            get => ConsultationSelectionnee?.Symptomes ?? string.Empty;
            set
            {
                if (ConsultationSelectionnee != null)
                {
                    ConsultationSelectionnee.Symptomes = value;
                    OnPropertyChanged(nameof(SymptomesConsultation));
                }
            }
        }

        public string DiagnosticConsultation
        {
            get => ConsultationSelectionnee?.Diagnostic ?? string.Empty;
            set
            {
                if (ConsultationSelectionnee != null)
                {
                    ConsultationSelectionnee.Diagnostic = value;
                    OnPropertyChanged(nameof(DiagnosticConsultation));
                }
            }
        }

        public string TraitementConsultation
        {
            get => ConsultationSelectionnee?.Traitement ?? string.Empty;
            set
            {
                if (ConsultationSelectionnee != null)
                {
                    ConsultationSelectionnee.Traitement = value;
                    OnPropertyChanged(nameof(TraitementConsultation));
                }
            }
        }

        public string ExamensConsultation
        {
            get => ConsultationSelectionnee?.ExamensPrescrits ?? string.Empty;
            set
            {
                if (ConsultationSelectionnee != null)
                {
                    ConsultationSelectionnee.ExamensPrescrits = value;
                    OnPropertyChanged(nameof(ExamensConsultation));
                }
            }
        }

        public string NotesConsultation
        {
            get => ConsultationSelectionnee?.Notes ?? string.Empty;
            set
            {
                if (ConsultationSelectionnee != null)
                {
                    ConsultationSelectionnee.Notes = value;
                    OnPropertyChanged(nameof(NotesConsultation));
                }
            }
        }
    }
}
