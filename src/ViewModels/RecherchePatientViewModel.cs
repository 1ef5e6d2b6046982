/*
 * Builds a patient search from optional criteria and loads the matching patients from the database
 * context into an observable list. Each criterion is a bound property, and the search command's
 * can-execute check needs at least one of them filled. A numeric ID short-circuits to an exact-ID
 * lookup; otherwise every filled criterion is ANDed onto one query. Results are sorted by last
 * then first name and copied into the same collection instance, while a second command hands an
 * empty patient to subscribers of the add-patient event.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore; 
using PatientManager.Commands;

namespace PatientManager.ViewModels
{
    public class RecherchePatientViewModel : ViewModelBase
    {
        /// <summary>
        /// The same context serves both the Patients query and the Consultations subquery used for
        /// diagnosis filtering.
        /// </summary>
        private readonly Models.PatientManagerContext _context;
        private string _nomRecherche;
        private string _prenomRecherche;
        private DateTime? _dateNaissanceRecherche;
        private Models.Patient _patientSelectionne;
        private ObservableCollection<Models.Patient> _patientsResultats;
        private string _idRecherche;
        private string _telephoneRecherche;
        private string _numeroSecuriteSocialeRecherche;
        private string _diagnosticRecherche;

        public string DiagnosticRecherche
        {
            get => _diagnosticRecherche;
            set => SetProperty(ref _diagnosticRecherche, value);
        }

        public string NumeroSecuriteSocialeRecherche
        {
            get => _numeroSecuriteSocialeRecherche;
            set => SetProperty(ref _numeroSecuriteSocialeRecherche, value);
        }

        public string TelephoneRecherche
        {
            get => _telephoneRecherche;
            set => SetProperty(ref _telephoneRecherche, value);
        }

        public string IdRecherche
        {
            get => _idRecherche;
            set => SetProperty(ref _idRecherche, value);
        }

        public string NomRecherche
        {
            get => _nomRecherche;
            set => SetProperty(ref _nomRecherche, value);
        }

        public string PrenomRecherche
        {
            get => _prenomRecherche;
            set => SetProperty(ref _prenomRecherche, value);
        }

        public DateTime? DateNaissanceRecherche
        {
            get => _dateNaissanceRecherche;
            set => SetProperty(ref _dateNaissanceRecherche, value);
        }

        public Models.Patient PatientSelectionne
        {
            get => _patientSelectionne;
            set => SetProperty(ref _patientSelectionne, value);
        }

        public ObservableCollection<Models.Patient> PatientsResultats
        {
            get => _patientsResultats;
            set => SetProperty(ref _patientsResultats, value);
        }

        public ICommand RechercherCommand { get; }
        public ICommand NouveauPatientCommand { get; }
        public event EventHandler<Models.Patient> DemandeAjoutPatient;

        public RecherchePatientViewModel(Models.PatientManagerContext context)
        {
            _context = context;
            PatientsResultats = new ObservableCollection<Models.Patient>();
            
            // The second lambda is the can-execute check, so the search depends on at least one
            // criterion being present.
            RechercherCommand = new RelayCommand(_ => ExecuterRecherche(), _ => PeutExecuterRecherche());
            NouveauPatientCommand = new RelayCommand(_ => ExecuterNouveauPatient());
        }

        private bool PeutExecuterRecherche()
        {
            // Whitespace-only text does not count as a criterion, while any birth date, once set,
            // does.
            return !string.IsNullOrWhiteSpace(IdRecherche) ||
                   !string.IsNullOrWhiteSpace(NomRecherche) ||
                   !string.IsNullOrWhiteSpace(PrenomRecherche) ||
                   !string.IsNullOrWhiteSpace(TelephoneRecherche) ||
                   !string.IsNullOrWhiteSpace(NumeroSecuriteSocialeRecherche) ||
                   DateNaissanceRecherche.HasValue ||
                   !string.IsNullOrWhiteSpace(DiagnosticRecherche);
        }

        private void ExecuterRecherche()
        {
            var query = _context.Patients.AsQueryable();

            // 🔎 Filtre ciblé si l'utilisateur a précisé un ID
            if (!string.IsNullOrWhiteSpace(IdRecherche) && int.TryParse(IdRecherche, out var id))
            {
                // When the ID parses, every other criterion is ignored: ID "12" with name "Martin"
                // returns only patient 12, whatever its name. A non-numeric ID such as "abc" falls
                // to the else branch, so with nothing else filled the query returns all patients.
                query = query.Where(p => p.Id == id);
            }
            else
            {
                // Each filled criterion adds its own Where, so they combine with AND, and each
                // text match is a substring match.
                if (!string.IsNullOrWhiteSpace(NumeroSecuriteSocialeRecherche))
                {
                    query = query.Where(p => p.NumeroSecuriteSociale.Contains(NumeroSecuriteSocialeRecherche));
                }
                if (!string.IsNullOrWhiteSpace(TelephoneRecherche))
                {
                    query = query.Where(p => p.Telephone.Contains(TelephoneRecherche));
                }
                // Unlike the other text fields, this check lets a whitespace-only value through,
                // so " " filters to names containing a space.
                if (!string.IsNullOrEmpty(NomRecherche))
                {
                    query = query.Where(p => p.Nom.Contains(NomRecherche));
                }
                if (!string.IsNullOrEmpty(PrenomRecherche))
                {
                    query = query.Where(p => p.Prenom.Contains(PrenomRecherche));
                }
                if (DateNaissanceRecherche.HasValue)
                {
                    // Both sides drop the time of day, so a picked 1980-05-03 14:00 matches a
                    // stored 1980-05-03 00:00.
                    var date = DateNaissanceRecherche.Value.Date;
                    query = query.Where(p => p.DateNaissance.Date == date);
                }
                
                if (!string.IsNullOrWhiteSpace(DiagnosticRecherche))
                {
                    var diag = DiagnosticRecherche.Trim();
                    // A patient is kept when any of its consultations has a non-null diagnosis
                    // containing the trimmed text. For example, "diab" matches "Diabète type 2",
                    // with case sensitivity left to the database collation.
                    query = query.Where(p => _context.Consultations.Any(c =>
                        c.PatientId == p.Id &&
                        c.Diagnostic != null && EF.Functions.Like(c.Diagnostic, $"%{diag}%")));
                }
            }

            // Résultats triés par nom et prénom
            var resultats = query.OrderBy(p => p.Nom).ThenBy(p => p.Prenom).ToList();

            // The list is emptied and refilled in place rather than replaced, so the instance the
            // view is bound to stays the same.
            PatientsResultats.Clear();
            foreach (var patient in resultats)
            {
                PatientsResultats.Add(patient);
            }
        }

        private void ExecuterNouveauPatient()
        {
            // The new patient is neither added to the context nor saved here. If no handler is
            // attached, the null-conditional call does nothing.
            var nouveauPatient = new Models.Patient();
            DemandeAjoutPatient?.Invoke(this, nouveauPatient);
        }
    }
}
