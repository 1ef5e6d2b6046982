/*
 * Computes dashboard statistics about patients and consultations from a PatientManagerContext and
 * exposes them to WPF bindings, along with small display classes and a count-to-visibility
 * converter. StatistiquesViewModel runs every calculation once, in its constructor, loading
 * patients and consultations into memory and counting them with LINQ. Scalar results go through
 * SetProperty, which raises PropertyChanged only when a value changes. List results are cleared
 * and refilled in ObservableCollections that are created before the first calculation. Each step
 * catches its own exceptions, so a failure leaves the results already set in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using PatientManager.Models;

namespace PatientManager.ViewModels
{
    /// <summary>
    /// Per-field summary of how many patients have a value, with display strings built from the
    /// stored numbers.
    /// </summary>
    public class AntecedentInfo
    {
        public string NomChamp { get; set; }
        public string Libelle { get; set; }
        public int PatientsAvecValeur { get; set; }
        public double Pourcentage { get; set; }
        public List<string> Exemples { get; set; } = new();

        /// <summary>
        /// Shows the count and the percentage with one decimal, so 12 and 40 give "12 patients
        /// (40.0%)".
        /// </summary>
        public string AffichageStats => $"{PatientsAvecValeur} patients ({Pourcentage:F1}%)";
        /// <summary>
        /// Shows at most the first three examples, comma-separated, and "Aucun exemple" when the
        /// list is empty.
        /// </summary>
        public string AffichageExemples => Exemples.Any() ? string.Join(", ", Exemples.Take(3)) : "Aucun exemple";
    }
}

namespace PatientManager.ViewModels
{
    /// <summary>
    /// The numeric values are nullable, so a field without numbers can leave them unset and its
    /// display strings stay empty.
    /// </summary>
    public class StatistiqueChamp
    {
        public string Code { get; set; }
        public string Libelle { get; set; }
        public string TypeChamp { get; set; }
        public int NombreValeurs { get; set; }
        public double? Moyenne { get; set; }
        public double? Min { get; set; }
        public double? Max { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<DistributionValeur> Distribution { get; set; }

        /// <summary>
        /// Gives an empty string when no mean is set, so bound text disappears; the mean is printed
        /// without rounding.
        /// </summary>
        public string AffichageMoyenne => Moyenne.HasValue ? $"Moyenne : {Moyenne}" : "";
        /// <summary>
        /// Needs both Min and Max; if either one is missing, nothing is shown.
        /// </summary>
        public string AffichageMinMax => (Min.HasValue && Max.HasValue) ? $"Min: {Min} - Max: {Max}" : "";
    }

    public class DistributionValeur
    {
        public string Valeur { get; set; }
        public int Nombre { get; set; }
        public double Pourcentage { get; set; }

        /// <summary>
        /// The percentage is printed as stored, with no rounding, so 3 and 37.5 give "X : 3
        /// (37.5%)".
        /// </summary>
        public string Affichage => $"{Valeur} : {Nombre} ({Pourcentage}%)";
    }
}

namespace PatientManager.ViewModels
{
    public class AntecedentItemViewModel
    {
        public string Label { get; set; }
        public int Count { get; set; }
        public string Pourcentage { get; set; }
        /// <summary>
        /// Pourcentage is already a formatted string and is appended as is, so Count 4 and "20%"
        /// give "4 (20%)".
        /// </summary>
        public string AffichageComplet => $"{Count} ({Pourcentage})";
    }

    public class AntecedentSectionViewModel
    {
        public string Titre { get; set; }
        public string SousTitre { get; set; }
        public List<AntecedentItemViewModel> Items { get; set; } = new List<AntecedentItemViewModel>();
        /// <summary>
        /// Returns 0 for an empty section instead of calling Max, which throws on an empty
        /// sequence.
        /// </summary>
        public int MaxCount => Items.Any() ? Items.Max(i => i.Count) : 0;
    }
}

namespace PatientManager.ViewModels
{
    /// <summary>
    /// Unlike StatistiqueChamp, the values are not nullable, so the display strings always show
    /// numbers, 0 by default.
    /// </summary>
    public class StatistiqueChampNumerique
    {
        public string Libelle { get; set; }
        public int NombreValeurs { get; set; }
        public double Moyenne { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<DistributionValeur> Distribution { get; set; }
        public string DescriptionStatut { get; set; }

        /// <summary>
        /// Rounds to one decimal, so 34.27 gives "34.3 ans".
        /// </summary>
        public string AffichageMoyenne => $"{Moyenne:F1} ans";
        public string AffichageMinMax => $"{Min} - {Max} ans";
        public string AffichageNombre => $"{NombreValeurs} patientes";
    }
}

namespace PatientManager.ViewModels
{
    /// <summary>
    /// Maps a count to Visibility in reverse: a positive count hides the target and zero shows it,
    /// so the bound element is visible only when there is nothing to count.
    /// </summary>
    public class CountToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int count)
                return count > 0 ? Visibility.Collapsed : Visibility.Visible;

            // An int is checked first, then any non-generic ICollection is measured by its Count.
            if (value is System.Collections.ICollection collection)
                return collection.Count > 0 ? Visibility.Collapsed : Visibility.Visible;

            // Null or any other type is treated as empty and gives Visible.
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Works one way only; binding back throws.
            throw new NotSupportedException();
        }
    }
}

namespace PatientManager.ViewModels
{
    /// <summary>
    /// All figures are snapshots taken at construction, because CalculerStatistiques is private and
    /// only the constructor calls it.
    /// </summary>
    public class StatistiquesViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Every calculation reads from this context; the view model never disposes it.
        /// </summary>
        private readonly PatientManagerContext _context;

        // Propriétés pour les statistiques générales
        private int _totalPatients;
        private int _nouveauxPatients;
        private double _ageMoyen;
        private string _repartitionHF;

        public int TotalPatients
        {
            get => _totalPatients;
            private set => SetProperty(ref _totalPatients, value);
        }

        public int NouveauxPatients
        {
            get => _nouveauxPatients;
            private set => SetProperty(ref _nouveauxPatients, value);
        }

        public double AgeMoyen
        {
            get => _ageMoyen;
            private set => SetProperty(ref _ageMoyen, value);
        }

        public string RepartitionHF
        {
            get => _repartitionHF;
            private set => SetProperty(ref _repartitionHF, value);
        }

        /// <summary>
        /// Holds preformatted "group: count" strings rather than objects.
        /// </summary>
        public ObservableCollection<string> GroupesSanguins { get; private set; }

        // Propriétés pour les consultations
        private int _totalConsultations;
        private int _consultationsCetteSemaine;
        private int _consultationsCeMois;
        private int _consultationsCetteAnnee;
        private double _moyenneConsultationsParJour;
        private double _moyenneConsultationsParPatient;
        private int _consultationsValidees;
        private int _consultationsEnAttente;
        private double _pourcentageValidation;
        private string _statutValidationGlobal;
        private string _periodeActiviteMax;

        public int TotalConsultations
        {
            get => _totalConsultations;
            private set => SetProperty(ref _totalConsultations, value);
        }

        public int ConsultationsCetteSemaine
        {
            get => _consultationsCetteSemaine;
            private set => SetProperty(ref _consultationsCetteSemaine, value);
        }

        public int ConsultationsCeMois
        {
            get => _consultationsCeMois;
            private set => SetProperty(ref _consultationsCeMois, value);
        }

        public int ConsultationsCetteAnnee
        {
            get => _consultationsCetteAnnee;
            private set => SetProperty(ref _consultationsCetteAnnee, value);
        }

        public double MoyenneConsultationsParJour
        {
            get => _moyenneConsultationsParJour;
            private set => SetProperty(ref _moyenneConsultationsParJour, value);
        }

        public double MoyenneConsultationsParPatient
        {
            get => _moyenneConsultationsParPatient;
            private set => SetProperty(ref _moyenneConsultationsParPatient, value);
        }

        public int ConsultationsValidees
        {
            get => _consultationsValidees;
            private set => SetProperty(ref _consultationsValidees, value);
        }

        public int ConsultationsEnAttente
        {
            get => _consultationsEnAttente;
            private set => SetProperty(ref _consultationsEnAttente, value);
        }

        public double PourcentageValidation
        {
            get => _pourcentageValidation;
            private set => SetProperty(ref _pourcentageValidation, value);
        }

        public string StatutValidationGlobal
        {
            get => _statutValidationGlobal;
            private set => SetProperty(ref _statutValidationGlobal, value);
        }

        public string PeriodeActiviteMax
        {
            get => _periodeActiviteMax;
            private set => SetProperty(ref _periodeActiviteMax, value);
        }

        /// <summary>
        /// TopItem fills different fields in each list: diagnostics set Diagnostic and the
        /// validation fields, while motifs set only Motif.
        /// </summary>
        public ObservableCollection<TopItem> TopDiagnostics { get; private set; }
        public ObservableCollection<TopItem> TopMotifs { get; private set; }
        public ObservableCollection<EvolutionMensuelleItem> EvolutionMensuelle { get; private set; }

        /// <summary>
        /// The collections must exist before CalculerStatistiques runs, because the steps Clear and
        /// Add into them. All the database queries therefore run synchronously inside the
        /// constructor.
        /// </summary>
        public StatistiquesViewModel(PatientManagerContext context)
        {
            _context = context;
            GroupesSanguins = new ObservableCollection<string>();
            TopDiagnostics = new ObservableCollection<TopItem>();
            TopMotifs = new ObservableCollection<TopItem>();
            EvolutionMensuelle = new ObservableCollection<EvolutionMensuelleItem>();

            CalculerStatistiques();
        }

        /// <summary>
        /// The order matters: the validation step and the top lists divide by TotalConsultations,
        /// which CalculerStatistiquesConsultations sets. If that step fails, TotalConsultations
        /// stays 0 and those percentages become 0.
        /// </summary>
        private void CalculerStatistiques()
        {
            try
            {
                CalculerStatistiquesPatients();
                CalculerStatistiquesConsultations();
                CalculerStatistiquesValidation();
                CalculerTopDiagnosticsEtMotifs();
                CalculerEvolutionMensuelle();
            }
            catch (Exception)
            {
                // En cas d'erreur, les valeurs déjà calculées sont conservées
            }
        }

        private void CalculerStatistiquesPatients()
        {
            try
            {
                // Loads every patient into memory; the counts below run on this list.
                var patients = _context.Patients.ToList();
                TotalPatients = patients.Count;

                // Nouveaux patients ce mois-ci
                var debutMois = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                // The month start comes from local time, so a patient created on the 1st at 00:00
                // counts as new.
                NouveauxPatients = patients.Count(p => p.DateCreation >= debutMois);

                // Âge moyen
                AgeMoyen = patients.Any() ? patients.Average(p => p.Age) : 0;

                // Répartition homme/femme
                var hommes = patients.Count(p => p.Sexe == "H");
                // Only the exact codes "H" and "F" are counted, so patients with any other or
                // missing value are in neither total and the two can add up to less than
                // TotalPatients.
                var femmes = patients.Count(p => p.Sexe == "F");
                // For example, 4 and 6 give "4H / 6F".
                RepartitionHF = $"{hommes}H / {femmes}F";

                // Groupes sanguins
                var groupes = patients
                    .Where(p => !string.IsNullOrEmpty(p.GroupeSanguin))
                    .GroupBy(p => p.GroupeSanguin)
                    .OrderByDescending(g => g.Count())
                    .Take(10)
                    .Select(g => $"{g.Key}: {g.Count()}")
                    .ToList();

                // The list is cleared only after the query succeeds, so an exception keeps the
                // previous groups. It then receives at most ten groups, most frequent first.
                GroupesSanguins.Clear();
                foreach (var groupe in groupes)
                {
                    GroupesSanguins.Add(groupe);
                }
            }
            catch (Exception)
            {
                // En cas d'erreur, utiliser des valeurs par défaut
            }
        }

        private void CalculerStatistiquesConsultations()
        {
            try
            {
                var consultations = _context.Consultations.ToList();
                TotalConsultations = consultations.Count;

                // Consultations cette semaine
                var debutSemaine = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
                // DayOfWeek is 0 for Sunday, so the week starts on Sunday: on a Wednesday it goes
                // back 3 days to Sunday at midnight.
                ConsultationsCetteSemaine = consultations.Count(c => c.DateConsultation >= debutSemaine);

                // Consultations ce mois
                var debutMois = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                // Only a lower bound is used, so consultations dated after today also count here
                // and in the other period counts.
                ConsultationsCeMois = consultations.Count(c => c.DateConsultation >= debutMois);

                // Consultations cette année
                var debutAnnee = new DateTime(DateTime.Now.Year, 1, 1);
                ConsultationsCetteAnnee = consultations.Count(c => c.DateConsultation >= debutAnnee);

                // Moyenne par jour (sur les 30 derniers jours)
                var dernierMois = DateTime.Now.AddDays(-30);
                // Unlike the month count, this is a rolling window that starts 30 days before the
                // current time, including the time of day.
                var consultationsDernierMois = consultations.Count(c => c.DateConsultation >= dernierMois);
                // Always divides by 30, so 45 consultations give 1.5 per day.
                MoyenneConsultationsParJour = consultationsDernierMois > 0 ? consultationsDernierMois / 30.0 : 0;

                // Moyenne par patient
                var totalPatients = _context.Patients.Count();
                // Patients are counted again with a separate Count query instead of reusing
                // TotalPatients; 30 consultations for 12 patients give 2.5.
                MoyenneConsultationsParPatient = totalPatients > 0 ? (double)TotalConsultations / totalPatients : 0;
            }
            catch (Exception)
            {
                // En cas d'erreur, utiliser des valeurs par défaut
            }
        }

        private void CalculerStatistiquesValidation()
        {
            try
            {
                var consultations = _context.Consultations.ToList();
                ConsultationsValidees = consultations.Count(c => c.EstValidee);
                ConsultationsEnAttente = consultations.Count(c => !c.EstValidee);
                // Divides by TotalConsultations from the previous step rather than by this list's
                // count, so 18 validated out of 20 gives 90.0, which reaches the top band.
                PourcentageValidation = TotalConsultations > 0 ? (ConsultationsValidees * 100.0 / TotalConsultations) : 0;

                // Déterminer le statut global
                if (PourcentageValidation >= 90)
                {
                    StatutValidationGlobal = "✅ Excellent";
                }
                else if (PourcentageValidation >= 70)
                {
                    // Each band includes its lower bound: 70 up to just under 90 is Satisfaisant,
                    // for example 85. Anything below 70, including 0 when there are no
                    // consultations, falls to À améliorer.
                    StatutValidationGlobal = "🟡 Satisfaisant";
                }
                else
                {
                    StatutValidationGlobal = "🔴 À améliorer";
                }
            }
            catch (Exception)
            {
                // En cas d'erreur, utiliser des valeurs par défaut
            }
        }

        private void CalculerTopDiagnosticsEtMotifs()
        {
            try
            {
                // Loads only consultations that have a diagnosis or a motif, and the same list
                // feeds both rankings.
                var consultations = _context.Consultations
                    .Where(c => !string.IsNullOrEmpty(c.Diagnostic) || !string.IsNullOrEmpty(c.Motif))
                    .ToList();

                // Top des diagnostics
                var topDiagnostics = consultations
                    .Where(c => !string.IsNullOrEmpty(c.Diagnostic))
                    .GroupBy(c => c.Diagnostic)
                    .OrderByDescending(g => g.Count())
                    .Take(10)
                    .Select(g => new TopItem
                    {
                        Diagnostic = g.Key,
                        Nombre = g.Count(),
                        Pourcentage = TotalConsultations > 0 ? (g.Count() * 100.0 / TotalConsultations) : 0,
                        Validées = g.Count(c => c.EstValidee),
                        AffichageValidation = $"{g.Count(c => c.EstValidee)}/{g.Count()}"
                    })
                    .ToList();

                // The percentages divide by TotalConsultations, so they are shares of all
                // consultations, not only of those with a diagnosis. For example, 5 of 40 gives
                // 12.5, and 3 validated in that group gives "3/5".
                TopDiagnostics.Clear();
                foreach (var diag in topDiagnostics)
                {
                    TopDiagnostics.Add(diag);
                }

                // Top des motifs
                var topMotifs = consultations
                    .Where(c => !string.IsNullOrEmpty(c.Motif))
                    .GroupBy(c => c.Motif)
                    .OrderByDescending(g => g.Count())
                    .Take(10)
                    .Select(g => new TopItem
                    {
                        Motif = g.Key,
                        Nombre = g.Count(),
                        Pourcentage = TotalConsultations > 0 ? (g.Count() * 100.0 / TotalConsultations) : 0
                    })
                    .ToList();

                // Motif entries leave Diagnostic, Validées and AffichageValidation at their
                // defaults.
                TopMotifs.Clear();
                foreach (var motif in topMotifs)
                {
                    TopMotifs.Add(motif);
                }
            }
            catch (Exception)
            {
                // En cas d'erreur, les collections gardent leur contenu actuel
            }
        }

        private void CalculerEvolutionMensuelle()
        {
            try
            {
                // The collection is cleared up front, so an exception in the middle of the loop
                // leaves only the months already added.
                EvolutionMensuelle.Clear();

                // Calculer l'évolution sur les 12 derniers mois
                var debut = DateTime.Now.AddMonths(-11);
                // Starts eleven months back and runs twelve times, ending with the current month;
                // in March it covers April of the previous year through March.
                for (int i = 0; i < 12; i++)
                {
                    var mois = debut.AddMonths(i);
                    // Moving to the first of the month gives the half-open range from debutMois up
                    // to, but not including, finMois, so each consultation falls in exactly one
                    // month.
                    var debutMois = new DateTime(mois.Year, mois.Month, 1);
                    var finMois = debutMois.AddMonths(1);

                    // Runs one database query per month, twelve in all.
                    var consultationsDuMois = _context.Consultations
                        .Where(c => c.DateConsultation >= debutMois && c.DateConsultation < finMois)
                        .ToList();

                    var consultationsValidees = consultationsDuMois.Count(c => c.EstValidee);
                    // A month with no consultations gets 0 rather than a division by zero.
                    var tauxValidation = consultationsDuMois.Count > 0 ?
                        (consultationsValidees * 100.0 / consultationsDuMois.Count) : 0;

                    // The month label uses the current culture's abbreviated month name.
                    EvolutionMensuelle.Add(new EvolutionMensuelleItem
                    {
                        Mois = mois.ToString("MMM yyyy"),
                        NombreConsultations = consultationsDuMois.Count,
                        NombreValidees = consultationsValidees,
                        TauxValidation = tauxValidation,
                        AffichageTaux = consultationsDuMois.Count > 0 ? $"{tauxValidation:F1}%" : "0%"
                    });
                }

                // Déterminer la période d'activité maximale
                var periodeMax = EvolutionMensuelle.OrderByDescending(e => e.NombreConsultations).FirstOrDefault();
                // OrderByDescending keeps the original order on ties, so the earliest month wins.
                // If every month has 0 consultations, the first month of the window is reported
                // with 0.
                if (periodeMax != null)
                {
                    PeriodeActiviteMax = $"{periodeMax.Mois} ({periodeMax.NombreConsultations} consultations)";
                }
                else
                {
                    PeriodeActiviteMax = "Aucune donnée disponible";
                }
            }
            catch (Exception)
            {
                // Only this step writes a message on failure; EvolutionMensuelle keeps the months
                // added before the error.
                PeriodeActiviteMax = "Erreur de calcul";
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no name is passed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Uses object.Equals, so assigning an equal value raises no PropertyChanged; the result
        /// tells whether the value changed.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        #endregion
    }

    public class TopItem
    {
        public string Diagnostic { get; set; }
        public string Motif { get; set; }
        public int Nombre { get; set; }
        public double Pourcentage { get; set; }
        public int Validées { get; set; }
        public string AffichageValidation { get; set; }
    }

    /// <summary>
    /// One row per month of the twelve-month window; AffichageTaux has one decimal, or "0%" for a
    /// month with no consultations.
    /// </summary>
    public class EvolutionMensuelleItem
    {
        public string Mois { get; set; }
        public int NombreConsultations { get; set; }
        public int NombreValidees { get; set; }
        public double TauxValidation { get; set; }
        public string AffichageTaux { get; set; }
    }
}
