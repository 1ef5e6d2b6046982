/*
 * Computes statistics over the speciality data that patients carry as JSON objects of string
 * values, for the active speciality whose code is given, all at construction. CalculerStatistiques
 * parses each record, gathers every key seen and picks one key as the age at first period. It
 * sends each other key either to an antecedent summary or to a per-field distribution built by
 * CalculerStatChamp or CalculerStatChampDynamique and the numeric, categorical and boolean
 * helpers. PreparerDonneesPourAffichageSimple parses the antecedent summary texts back into the
 * two antecedent sections. Parsed records travel between methods as anonymous objects read through
 * dynamic, and errors are logged to Debug and swallowed.
 */
using PatientManager.Commands;
using PatientManager.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace PatientManager.ViewModels
{
    /// <summary>
    /// All results are set from the constructor, and the class has no public method that recomputes
    /// them, so a new instance is needed to see changed data.
    /// </summary>
    public class StatistiquesMetierViewModel : ViewModelBase
    {
        /// <summary>
        /// Read only by CalculerStatistiques, which runs from the constructor, so its queries
        /// execute synchronously during construction.
        /// </summary>
        private readonly PatientManagerContext _context;
        /// <summary>
        /// Compared for exact equality with Specialite.Code, and only a speciality flagged Actif
        /// can match.
        /// </summary>
        private readonly string _specialiteCode;

        // Statistiques spécifiques (âge des premières règles)
        private StatistiqueChampNumerique _statsAgePremiersRegles;
        /// <summary>
        /// Null when no key for the age at first period is found, when none of its values parse as
        /// a number, or when computing it throws. It is set through SetProperty, unlike the
        /// auto-properties below.
        /// </summary>
        public StatistiqueChampNumerique StatsAgePremiersRegles
        {
            get => _statsAgePremiersRegles;
            private set => SetProperty(ref _statsAgePremiersRegles, value);
        }
        /// <summary>
        /// Created once in the constructor and filled in place by
        /// PreparerDonneesPourAffichageSimple, which sets Titre, SousTitre and Items without
        /// replacing the instance.
        /// </summary>
        public AntecedentSectionViewModel AntecedentsMedicaux { get; private set; }
        public AntecedentSectionViewModel AntecedentsChirurgicaux { get; private set; }

        // Données générales
        public int TotalPatients { get; private set; }
        /// <summary>
        /// Null when no active speciality matches the code.
        /// </summary>
        public string NomSpecialite { get; private set; }
        private ObservableCollection<ChampViewModel> _antecedentsChamps;
        /// <summary>
        /// Each computation replaces this with a new collection rather than clearing it. It stays
        /// null if CalculerStatistiques returns early or throws before step 6.
        /// </summary>
        public ObservableCollection<ChampViewModel> AntecedentsChamps
        {
            get => _antecedentsChamps;
            private set => SetProperty(ref _antecedentsChamps, value);
        }
        /// <summary>
        /// Created once, then cleared and refilled, so a binding to this instance sees the new
        /// items.
        /// </summary>
        public ObservableCollection<StatistiqueChamp> StatistiquesChamps { get; private set; }

        /// <summary>
        /// Runs the whole computation synchronously, so the context must already be usable when the
        /// view model is built.
        /// </summary>
        public StatistiquesMetierViewModel(PatientManagerContext context, string specialiteCode)
        {
            _context = context;
            _specialiteCode = specialiteCode;

            // The collection and both section view models are created before the computation, so
            // they exist even when it returns early or throws.
            StatistiquesChamps = new ObservableCollection<StatistiqueChamp>();
            AntecedentsMedicaux = new AntecedentSectionViewModel();
            AntecedentsChirurgicaux = new AntecedentSectionViewModel();
            CalculerStatistiques();
        }

        /// <summary>
        /// Steps run in a fixed order: load the speciality, parse every patient record, find the
        /// age key, classify the remaining keys, compute field statistics, build antecedent
        /// summaries, then fill the antecedent sections from those summaries. Any exception stops
        /// the remaining steps and keeps whatever was already assigned.
        /// </summary>
        private void CalculerStatistiques()
        {
            try
            {
                // Champs is loaded eagerly because later steps look up fields by Code in memory
                // for each key. If several active specialities match, the first one returned is
                // used.
                var specialite = _context.Specialites
                    .Include(s => s.Champs)
                    .FirstOrDefault(s => s.Code == _specialiteCode && s.Actif);

                // Returning here leaves NomSpecialite null, TotalPatients 0 and AntecedentsChamps
                // null.
                if (specialite == null)
                    return;

                NomSpecialite = specialite.Nom;

                // Récupérer les patients ayant des données de spécialité
                var patients = _context.Patients
                    .Where(p => !string.IsNullOrEmpty(p.DonneesSpecialite))
                    .ToList();

                // Counted from the raw rows. With 10 non-empty rows of which 2 hold invalid JSON,
                // TotalPatients is 10 while only 8 records reach toutesLesDonnees.
                TotalPatients = patients.Count;

                // With no rows, PreparerDonneesPourAffichageSimple is never reached, so the
                // antecedent sections keep the values they were constructed with.
                if (TotalPatients == 0)
                    return;

                System.Diagnostics.Debug.WriteLine($"🔍 Calcul statistiques pour {TotalPatients} patients");

                // ÉTAPE 1: Découvrir les clés réelles dans les JSON
                var toutesLesDonnees = new List<object>();
                // Uses the default case-sensitive comparison, so 'Age' and 'age' count as two
                // keys. Its enumeration order drives the order of the field statistics built
                // later.
                var clesUniques = new HashSet<string>();

                foreach (var patient in patients)
                {
                    try
                    {
                        // Each record must be a JSON object whose values are all strings. A
                        // number, boolean or nested value makes deserialization throw, and that
                        // patient is logged and skipped. A literal null yields a null dictionary.
                        var donneesJson = JsonSerializer.Deserialize<Dictionary<string, string>>(patient.DonneesSpecialite);
                        // Null or empty dictionaries are skipped, so those patients add no keys
                        // and no values but still count in TotalPatients.
                        if (donneesJson != null && donneesJson.Any())
                        {
                            // These anonymous objects are read back elsewhere through dynamic,
                            // with Donnees cast to Dictionary<string, string>. Renaming Donnees
                            // here needs the same change in every reader.
                            toutesLesDonnees.Add(new
                            {
                                Patient = patient,
                                Donnees = donneesJson
                            });

                            // Collecter toutes les clés uniques
                            foreach (var key in donneesJson.Keys)
                            {
                                clesUniques.Add(key);
                                // Logging only. It lists keys that might be the age at first
                                // period and has no effect on the later choice.
                                if (key.Contains("regles", StringComparison.OrdinalIgnoreCase) ||
                                    key.Contains("menarche", StringComparison.OrdinalIgnoreCase) ||
                                    key.Contains("premiers", StringComparison.OrdinalIgnoreCase))
                                {
                                    System.Diagnostics.Debug.WriteLine($"🔎 Clé candidate: '{key}' (patient {patient.Id})");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine($"❌ Erreur parsing JSON patient {patient.Id}: {ex.Message}");
                    }
                }

                System.Diagnostics.Debug.WriteLine($"🔑 Clés uniques dans les JSON: {string.Join(", ", clesUniques)}");

                // Afficher un échantillon des données pour diagnostic
                System.Diagnostics.Debug.WriteLine($"📊 Échantillon des données (3 premiers patients):");
                // Diagnostic output only: the JSON is parsed a second time and failures are
                // ignored. The 'age' and 'regle' tests here are case-sensitive.
                foreach (var patient in patients.Where(p => p.Sexe == "F").Take(3))
                {
                    try
                    {
                        var donneesJson = JsonSerializer.Deserialize<Dictionary<string, string>>(patient.DonneesSpecialite);
                        if (donneesJson != null)
                        {
                            System.Diagnostics.Debug.WriteLine($"  Patient {patient.Id}:");
                            foreach (var kvp in donneesJson.OrderBy(k => k.Key))
                            {
                                if (kvp.Key.Contains("age") || kvp.Key.Contains("regle"))
                                {
                                    System.Diagnostics.Debug.WriteLine($"    {kvp.Key} = {kvp.Value}");
                                }
                            }
                        }
                    }
                    catch { }
                }

                // Marks each key as declared in the speciality's fields or not, by exact Code.
                // Step 5 uses the same test to choose CalculerStatChamp over
                // CalculerStatChampDynamique.
                foreach (var champ in clesUniques.OrderBy(c => c))
                {
                    var defini = specialite.Champs.Any(c => c.Code == champ);
                    System.Diagnostics.Debug.WriteLine($"   {champ} {(defini ? "(défini)" : "(dynamique)")}");
                }

                // ÉTAPE 2: Identifier le champ "âge premières règles"
                string? champAgePremiersReglesKey = null;
                // Exact keys are tried in array order and the first one present wins. If both
                // age_premiers_regles and age_menarche exist, age_premiers_regles is used.
                string[] possibleKeys = new[] {
                     "age_premiers_regles",
                    "age_premières_règles",
                    "age_menarche",
                    "menarche_age",
                    "premières_règles_age",
                    "age_des_premieres_regles"
                 };

                foreach (var key in possibleKeys)
                {
                    if (clesUniques.Contains(key))
                    {
                        champAgePremiersReglesKey = key;
                        System.Diagnostics.Debug.WriteLine($"✅ Champ trouvé: '{key}'");
                        break;
                    }
                }

                // Si pas trouvé exactement, chercher avec contains
                if (champAgePremiersReglesKey == null)
                {
                    // Fallback: the first key containing 'regles' or 'menarche' in any case.
                    // HashSet enumeration order is not defined, so with several matching keys the
                    // choice depends on the set's internal order. Keys that match only 'premiers'
                    // are not picked here.
                    foreach (var key in clesUniques)
                    {
                        if (key.Contains("regles", StringComparison.OrdinalIgnoreCase) ||
                            key.Contains("menarche", StringComparison.OrdinalIgnoreCase))
                        {
                            champAgePremiersReglesKey = key;
                            System.Diagnostics.Debug.WriteLine($"✅ Champ trouvé par contains: '{key}'");
                            break;
                        }
                    }
                }

                // ÉTAPE 3: Calculer la statistique pour le champ trouvé
                if (champAgePremiersReglesKey != null)
                {
                    // Uses the two-argument overload, which parses values as double.
                    CalculerStatsAgePremiersRegles(toutesLesDonnees, champAgePremiersReglesKey);
                }
                else
                {
                    System.Diagnostics.Debug.WriteLine($"⚠️ Champ 'âge premières règles' non trouvé, utilisation de l'affichage simple");
                    // The key stays null, so step 4 skips nothing and every key is classified.
                    StatsAgePremiersRegles = null;
                }

                // ÉTAPE 4: Séparer les champs antécédents des autres champs
                var autresChamps = new List<string>();
                var champsAntecedents = new List<string>();

                // The chosen age key is skipped, so it never appears again among the field
                // statistics or the antecedents.
                foreach (var champCode in clesUniques)
                {
                    if (champCode == champAgePremiersReglesKey) continue; // Déjà traité

                    // Vérifier si c'est un champ d'antécédent
                    if (EstUnChampAntecedent(champCode))
                    {
                        champsAntecedents.Add(champCode);
                        System.Diagnostics.Debug.WriteLine($"   ↳ Classé comme ANTÉCÉDENT: {champCode}");
                    }
                    else
                    {
                        autresChamps.Add(champCode);
                        System.Diagnostics.Debug.WriteLine($"   ↳ Classé comme AUTRE: {champCode}");
                    }
                }

                // ÉTAPE 5: Calculer les stats pour les autres champs
                StatistiquesChamps.Clear();

                // Fields are processed in HashSet order, which becomes the display order of
                // StatistiquesChamps.
                foreach (var champCode in autresChamps)
                {
                    var champSpecialite = specialite.Champs
                        .FirstOrDefault(c => c.Code == champCode);

                    // Declared keys use the speciality's TypeChamp and Libelle, while other keys
                    // get a type guessed from their values. A null result means the key held only
                    // blank values, and it is left out.
                    if (champSpecialite != null)
                    {
                        var stat = CalculerStatChamp(champSpecialite, toutesLesDonnees);
                        if (stat != null)
                        {
                            StatistiquesChamps.Add(stat);
                        }
                    }
                    else
                    {
                        // Champ dynamique (non défini dans les champs de spécialité)
                        var statDynamique = CalculerStatChampDynamique(champCode, toutesLesDonnees);
                        if (statDynamique != null)
                        {
                            StatistiquesChamps.Add(statDynamique);
                        }
                    }
                }
                // ÉTAPE 6: Calculer les stats pour les antécédents
                AntecedentsChamps = new ObservableCollection<ChampViewModel>();

                // Each antecedent key yields one ChampViewModel whose Valeur is the text summary
                // that PreparerDonneesPourAffichageSimple parses later.
                foreach (var champCode in champsAntecedents)
                {
                    var statAntecedent = CreerStatistiquesAntecedent(champCode, toutesLesDonnees);
                    if (statAntecedent != null)
                    {
                        AntecedentsChamps.Add(statAntecedent);
                    }
                }
                // Must come after step 6, because it searches AntecedentsChamps for the medical
                // and surgical summaries.
                PreparerDonneesPourAffichageSimple();

                System.Diagnostics.Debug.WriteLine($"✅ Stats calculées: {StatsAgePremiersRegles != null}, Autres champs: {StatistiquesChamps.Count}, Antécédents: {AntecedentsChamps.Count}");
            }
            catch (Exception ex)
            {
                // Properties assigned before the failure keep their values; nothing is rolled
                // back.
                System.Diagnostics.Debug.WriteLine($"❌ Erreur calcul statistiques: {ex.Message}");
            }
        }
        /// <summary>
        /// Collects the values of nomChamp that parse as double in the current culture, so '12,5'
        /// or '12.5' is accepted depending on the culture. It then fills StatsAgePremiersRegles
        /// with the count, rounded mean, min, max and a distribution by rounded year.
        /// </summary>
        private void CalculerStatsAgePremiersRegles(List<object> donneesPatients, string nomChamp)
        {
            try
            {
                // Extraire toutes les valeurs du champ
                var valeurs = donneesPatients
                    .Where(x =>
                    {
                        dynamic dynObj = x;
                        var donnees = (Dictionary<string, string>)dynObj.Donnees;
                        return donnees.ContainsKey(nomChamp);
                    })
                    .Select(x =>
                    {
                        dynamic dynObj = x;
                        var donnees = (Dictionary<string, string>)dynObj.Donnees;
                        return donnees[nomChamp];
                    })
                    .Where(v => !string.IsNullOrWhiteSpace(v) && double.TryParse(v, out _))
                    .Select(v => double.Parse(v))
                    .ToList();

                // When no value is numeric, the statistic is cleared rather than shown with zeros.
                if (!valeurs.Any())
                {
                    StatsAgePremiersRegles = null;
                    return;
                }

                foreach (var valeur in valeurs)
                {
                    System.Diagnostics.Debug.WriteLine($"   Valeur '{nomChamp}': {valeur}");
                }

                // Average, Min and Max cannot fail on an empty sequence here, because the list was
                // just checked to be non-empty.
                var moyenne = valeurs.Average();
                var min = valeurs.Min();
                var max = valeurs.Max();

                System.Diagnostics.Debug.WriteLine($"✅ Stats calculées pour '{nomChamp}':");
                System.Diagnostics.Debug.WriteLine($"   Valeurs: {valeurs.Count}, Moyenne: {moyenne:F1}, Min: {min}, Max: {max}");

                // Distribution par année
                var distribution = valeurs
                    .GroupBy(v => Math.Round(v))
                    .OrderBy(g => g.Key)
                    .Select(g => new DistributionValeur
                    {
                        Valeur = $"{g.Key} ans",
                        Nombre = g.Count(),
                        Pourcentage = Math.Round(g.Count() * 100.0 / valeurs.Count, 1)
                    })
                    .ToList();

                // Min, Max and the distribution keys use Math.Round's default to-even rounding.
                // Values 12.4, 12.5 and 13.5 give Min 12, Max 14, and buckets '12 ans' 2 (66.7%)
                // and '14 ans' 1 (33.3%). The description uses the unrounded mean, not Moyenne.
                StatsAgePremiersRegles = new StatistiqueChampNumerique
                {
                    Libelle = "Âge des premières règles",
                    NombreValeurs = valeurs.Count,
                    Moyenne = Math.Round(moyenne, 1),
                    Min = (int)Math.Round(min),
                    Max = (int)Math.Round(max),
                    Distribution = new ObservableCollection<DistributionValeur>(distribution),
                    DescriptionStatut = ObtenirDescriptionAgePremiersRegles(moyenne)
                };
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"❌ Erreur dans CalculerStatsAgePremiersRegles: {ex.Message}");
                StatsAgePremiersRegles = null;
            }
        }
        /// <summary>
        /// Builds statistics for a key not declared in the speciality, and NombreValeurs counts
        /// every non-blank value. The type is Number only when more than one value parses as
        /// double, so a single numeric value is treated as Text.
        /// </summary>
        private StatistiqueChamp CalculerStatChampDynamique(string champCode, List<object> donneesPatients)
        {
            try
            {
                // Extraire les valeurs du champ dynamique
                var valeurs = donneesPatients
                    .Where(x =>
                    {
                        dynamic dynObj = x;
                        var donnees = (Dictionary<string, string>)dynObj.Donnees;
                        return donnees.ContainsKey(champCode);
                    })
                    .Select(x =>
                    {
                        dynamic dynObj = x;
                        var donnees = (Dictionary<string, string>)dynObj.Donnees;
                        return donnees[champCode];
                    })
                    .Where(v => !string.IsNullOrWhiteSpace(v))
                    .ToList();

                if (!valeurs.Any())
                    return null;

                // Deviner le type en fonction des valeurs
                var stat = new StatistiqueChamp
                {
                    Code = champCode,
                    Libelle = FormatLibelleDynamique(champCode),
                    TypeChamp = "Dynamique",
                    NombreValeurs = valeurs.Count,
                    Distribution = new ObservableCollection<DistributionValeur>()
                };

                // Si c'est un nombre
                var valeursNum = valeurs
                    .Select(v => double.TryParse(v, out var n) ? n : (double?)null)
                    .Where(n => n.HasValue)
                    .Select(n => n.Value)
                    .ToList();

                // The whole list, non-numeric entries included, goes to CalculerStatNumerique,
                // which parses again and ignores values that fail. For '12', 'abc', '14' the mean
                // is 13 while NombreValeurs is 3.
                if (valeursNum.Any() && valeursNum.Count > 1)
                {
                    stat.TypeChamp = "Number";
                    CalculerStatNumerique(stat, valeurs);
                }
                else
                {
                    stat.TypeChamp = "Text";
                    CalculerStatCategorielle(stat, valeurs);
                }

                return stat;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Underscores and hyphens become spaces, the text is lower-cased, and each word gets an
        /// upper-case first letter, so 'TAILLE-max' gives 'Taille Max'. RemoveEmptyEntries stops
        /// word[0] from being read on an empty word when separators repeat.
        /// </summary>
        private string FormatLibelleDynamique(string champCode)
        {
            // Convertir "poids_moyen" en "Poids Moyen"
            return string.Join(" ", champCode.Replace('_', ' ').Replace('-', ' ').ToLower().Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(word => char.ToUpper(word[0]) + word.Substring(1)));
        }
        /// <summary>
        /// This variant reads the fixed key age_premiers_regles and parses with int.TryParse, so
        /// '12.5' is rejected. Min and Max are taken as integers, and the distribution groups on
        /// exact values with no rounding.
        /// </summary>
        private void CalculerStatsAgePremiersRegles(List<object> donneesPatients)
        {
            try
            {
                // Extraire les valeurs du champ 'age_premiers_regles'
                var valeursAge = donneesPatients
                    .Where(x => ((Dictionary<string, string>)((dynamic)x).Donnees).ContainsKey("age_premiers_regles"))
                    .Select(x => ((Dictionary<string, string>)((dynamic)x).Donnees)["age_premiers_regles"])
                    .Where(v => !string.IsNullOrWhiteSpace(v) && int.TryParse(v, out _))
                    .Select(v => int.Parse(v))
                    .ToList();

                if (!valeursAge.Any())
                {
                    StatsAgePremiersRegles = null;
                    return;
                }

                var moyenne = valeursAge.Average();
                var min = valeursAge.Min();
                var max = valeursAge.Max();

                // Distribution par année
                var distribution = valeursAge
                    .GroupBy(a => a)
                    .OrderBy(g => g.Key)
                    .Select(g => new DistributionValeur
                    {
                        Valeur = $"{g.Key} ans",
                        Nombre = g.Count(),
                        Pourcentage = Math.Round(g.Count() * 100.0 / valeursAge.Count, 1)
                    })
                    .ToList();

                StatsAgePremiersRegles = new StatistiqueChampNumerique
                {
                    Libelle = "Âge des premières règles",
                    NombreValeurs = valeursAge.Count,
                    Moyenne = Math.Round(moyenne, 1),
                    Min = min,
                    Max = max,
                    Distribution = new ObservableCollection<DistributionValeur>(distribution),
                    DescriptionStatut = ObtenirDescriptionAgePremiersRegles(moyenne)
                };
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"❌ Erreur dans CalculerStatsAgePremiersRegles: {ex.Message}");
                StatsAgePremiersRegles = null;
            }
        }

        /// <summary>
        /// The bands are below 11, 11 to 13 inclusive, above 13 up to 15 inclusive, and above 15.
        /// The mean passed in is unrounded, so 13.04 shows as Moyenne 13.0 yet falls in the
        /// 'Légèrement tardif' band.
        /// </summary>
        private string ObtenirDescriptionAgePremiersRegles(double moyenne)
        {
            if (moyenne < 11)
                return "⚠️ Ménarche précoce (< 11 ans)";
            if (moyenne >= 11 && moyenne <= 13)
                return "✅ Normal (11-13 ans)";
            if (moyenne > 13 && moyenne <= 15)
                return "ℹ️ Légèrement tardif (13-15 ans)";
            return "⚠️ Ménarche tardive (> 15 ans)";
        }

        /// <summary>
        /// Prépare les données pour l'affichage simple (Antécédents médicaux et chirurgicaux)
        /// </summary>
        private void PreparerDonneesPourAffichageSimple()
        {
            try
            {
                // === ANTÉCÉDENTS MÉDICAUX ===
                var antecedentMedical = AntecedentsChamps?.FirstOrDefault(a =>
                    a.Libelle.Contains("médicaux", StringComparison.OrdinalIgnoreCase) ||
                    a.Code.Contains("medicaux", StringComparison.OrdinalIgnoreCase));

                // Matches on Libelle containing 'médicaux' or Code containing 'medicaux'.
                // GetLibelleAntecedent labels medical codes 'Antécédents médicaux', so they match
                // through Libelle. A summary reading 'Aucun antécédent (N patients)' is non-empty
                // too, so it becomes the subtitle with no items.
                if (antecedentMedical != null && !string.IsNullOrEmpty(antecedentMedical.Valeur))
                {
                    AntecedentsMedicaux.Titre = "ANTÉCÉDENTS MÉDICAUX";
                    AntecedentsMedicaux.SousTitre = ExtrairePremiereLigne(antecedentMedical.Valeur);
                    AntecedentsMedicaux.Items = ParseAntecedentItems(antecedentMedical.Valeur);
                }
                else
                {
                    // Only Titre and SousTitre are set here, so Items keeps whatever it held
                    // before.
                    AntecedentsMedicaux.Titre = "ANTÉCÉDENTS MÉDICAUX";
                    AntecedentsMedicaux.SousTitre = "Aucun antécédent médical enregistré";
                }

                // === ANTÉCÉDENTS CHIRURGICAUX ===
                var antecedentChirurgical = AntecedentsChamps?.FirstOrDefault(a =>
                    a.Libelle.Contains("chirurgicaux", StringComparison.OrdinalIgnoreCase) ||
                    a.Code.Contains("chirurgicaux", StringComparison.OrdinalIgnoreCase));

                // Same lookup for the surgical summary; the first match in AntecedentsChamps order
                // is used.
                if (antecedentChirurgical != null && !string.IsNullOrEmpty(antecedentChirurgical.Valeur))
                {
                    AntecedentsChirurgicaux.Titre = "ANTÉCÉDENTS CHIRURGICAUX";
                    AntecedentsChirurgicaux.SousTitre = ExtrairePremiereLigne(antecedentChirurgical.Valeur);
                    AntecedentsChirurgicaux.Items = ParseAntecedentItems(antecedentChirurgical.Valeur);
                }
                else
                {
                    AntecedentsChirurgicaux.Titre = "ANTÉCÉDENTS CHIRURGICAUX";
                    AntecedentsChirurgicaux.SousTitre = "Aucun antécédent chirurgical enregistré";
                }

                System.Diagnostics.Debug.WriteLine($"✅ Données affichage simple préparées");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"❌ Erreur PreparerDonneesPourAffichageSimple: {ex.Message}");
            }
        }
        /// <summary>
        /// Splitting on both '\r' and '\n' with empty entries removed handles the CRLF endings that
        /// StringBuilder.AppendLine can produce. '3 patients avec antécédents (30%)\r\n- HTA: 2
        /// (20%)' gives '3 patients avec antécédents (30%)'.
        /// </summary>
        private string ExtrairePremiereLigne(string texte)
        {
            if (string.IsNullOrEmpty(texte)) return "";
            return texte.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "";
        }
        /// <summary>
        /// Turns a summary built by CreerStatistiquesAntecedent into items. The first non-empty
        /// line is the header and is skipped. Only later lines that start with '-' after trimming
        /// are parsed, and lines that fail to parse are dropped.
        /// </summary>
        private List<AntecedentItemViewModel> ParseAntecedentItems(string texte)
        {
            var items = new List<AntecedentItemViewModel>();

            if (string.IsNullOrEmpty(texte))
                return items;

            // Ignorer la première ligne (c'est le résumé)
            var lignes = texte.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            // Parser les lignes commençant par "-" (détails)
            foreach (var ligne in lignes.Skip(1)) // Skip premier ligne
            {
                var trimmed = ligne.Trim();
                if (trimmed.StartsWith("-"))
                {
                    var item = ParseLigneAntecedent(trimmed);
                    if (item != null)
                        items.Add(item);
                }
            }

            return items;
        }
        /// <summary>
        /// Expects '- Label: count (percent)', and splitting at the last colon keeps colons inside
        /// the label: '- Type: A: 3 (30%)' gives Label 'Type: A', Count 3, Pourcentage '30%'. The
        /// count is the first run of digits after that colon. A line shorter than two characters,
        /// or one with no colon, no digits or a count too large for int, gives null.
        /// </summary>
        private AntecedentItemViewModel ParseLigneAntecedent(string ligne)
        {
            try
            {
                // Format attendu: "- Nom: Count (Pourcentage)" ou "- Nom: Count"
                var content = ligne.Substring(2); // retire "- "

                // Séparer nom et valeur
                var lastColonIndex = content.LastIndexOf(':');
                if (lastColonIndex == -1)
                    return null;

                var label = content.Substring(0, lastColonIndex).Trim();
                var valeur = content.Substring(lastColonIndex + 1).Trim();

                // Extraire le count
                var countMatch = System.Text.RegularExpressions.Regex.Match(valeur, @"(\d+)");
                if (!countMatch.Success)
                    return null;

                int count = int.Parse(countMatch.Value);

                // Extraire le pourcentage si présent
                var pourcentageMatch = System.Text.RegularExpressions.Regex.Match(valeur, @"\(([^)]+)\)");
                // The text inside the parentheses is kept as written, percent sign included, or is
                // empty when there are none.
                string pourcentage = pourcentageMatch.Success ? pourcentageMatch.Groups[1].Value.Trim() : "";

                return new AntecedentItemViewModel
                {
                    Label = label,
                    Count = count,
                    Pourcentage = pourcentage
                };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Vérifie si un champ est un champ d'antécédent
        /// </summary>
        private bool EstUnChampAntecedent(string champCode)
        {
            // Lower-cased with the current culture, then tested by substring. 'dossier_medical'
            // matches, while 'medicaments' and 'chirurgie' do not, since they contain neither
            // 'medical' nor 'chirurgic'.
            var champLower = champCode.ToLower();
            return champLower.Contains("antecedent") || champLower.Contains("antécédent") ||
                    champLower.Contains("medical") || champLower.Contains("médical") ||
                    champLower.Contains("chirurgical") || champLower.Contains("chirurgic") ||
                    champLower == "antecedents_medicaux" || champLower == "antecedents_chirurgicaux";
        }

        /// <summary>
        /// Crée la statistique pour un champ d'antécédent
        /// </summary>
        private ChampViewModel CreerStatistiquesAntecedent(string champCode, List<object> donneesPatients)
        {
            try
            {
                // Déterminer le libellé en fonction du code
                string libelle = GetLibelleAntecedent(champCode);

                // Extraire les valeurs de ce champ
                var valeurs = donneesPatients
                    .Where(x =>
                    {
                        dynamic dynObj = x;
                        var donnees = (Dictionary<string, string>)dynObj.Donnees;
                        return donnees.ContainsKey(champCode);
                    })
                    .Select(x =>
                    {
                        dynamic dynObj = x;
                        var donnees = (Dictionary<string, string>)dynObj.Donnees;
                        return donnees[champCode];
                    })
                    .Where(v => !string.IsNullOrWhiteSpace(v) && v != "Aucun")
                    .ToList();

                // Values equal to 'Aucun' exactly, case-sensitive, count as empty. With no usable
                // value the summary is a single placeholder line with TotalPatients, which
                // PreparerDonneesPourAffichageSimple shows as the subtitle with no items.
                if (!valeurs.Any())
                {
                    return new ChampViewModel
                    {
                        Code = champCode,
                        Libelle = libelle,
                        Valeur = $"Aucun antécédent ({TotalPatients} patients)"
                    };
                }

                // Compter les patients avec ce champ rempli : valeurs en tient une par patient,
                // sans les vides ni "Aucun"
                int patientsAvecChamp = valeurs.Count;

                // TotalPatients is at least 1 here, because the caller returns earlier when it is
                // 0. Three filled values out of 10 patients give 30.
                double tauxRemplissage = Math.Round(patientsAvecChamp * 100.0 / TotalPatients, 1);

                // Analyser la distribution des antécédents
                var valeursSplit = valeurs
                    .SelectMany(v => v.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    .Select(v => v.Trim())
                    .Where(v => !string.IsNullOrWhiteSpace(v))
                    .ToList();

                // Mentions are grouped by exact text, so 'HTA' and 'hta' stay separate, and a
                // patient listing a mention twice counts twice. OrderByDescending is stable, so
                // ties keep their first-seen order.
                var distribution = valeursSplit
                    .GroupBy(v => v)
                    .OrderByDescending(g => g.Count())
                    .ToList();

                // Créer le résumé
                var sb = new System.Text.StringBuilder();
                sb.AppendLine($"{patientsAvecChamp} patients avec antécédents ({tauxRemplissage}%)");

                // At most five mentions get their own line, and the rest are summed into 'Autres'.
                // Each percentage is over TotalPatients, not over mentions. With 10 patients and
                // values 'HTA; Diabète' and 'HTA', the lines are '2 patients avec antécédents
                // (20%)', '- HTA: 2 (20%)' and '- Diabète: 1 (10%)'.
                var topAntecedents = Math.Min(5, distribution.Count);
                for (int i = 0; i < topAntecedents; i++)
                {
                    var item = distribution[i];
                    double pourcentage = Math.Round(item.Count() * 100.0 / TotalPatients, 1);
                    // ParseLigneAntecedent reads this '- label: count (percent%)' layout back, so
                    // changing the layout changes the parsed items.
                    sb.AppendLine($"- {item.Key}: {item.Count()} ({pourcentage}%)");
                }

                if (distribution.Count > topAntecedents)
                {
                    var autres = distribution.Skip(topAntecedents).Sum(g => g.Count());
                    double pourcentageAutres = Math.Round(autres * 100.0 / TotalPatients, 1);
                    sb.AppendLine($"- Autres: {autres} ({pourcentageAutres}%)");
                }

                return new ChampViewModel
                {
                    Code = champCode,
                    Libelle = libelle,
                    Valeur = sb.ToString()
                };
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"❌ Erreur CreerStatistiquesAntecedent: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Obtient le libellé pour un champ d'antécédent
        /// </summary>
        private string GetLibelleAntecedent(string champCode)
        {
            // Medical patterns are tested first, so a code containing both 'medical' and
            // 'chirurgical' is labelled medical. Any other code is returned unchanged as its own
            // label.
            var champLower = champCode.ToLower();

            if (champLower.Contains("medicaux") || champLower.Contains("medical") || champLower.Contains("médical"))
                return "Antécédents médicaux";

            if (champLower.Contains("chirurgicaux") || champLower.Contains("chirurgical"))
                return "Antécédents chirurgicaux";

            return champCode;
        }
        /// <summary>
        /// Summarises a declared field as 'N patients (P%)'. N counts values that are neither blank
        /// nor exactly 'Aucun', and P is over TotalPatients, or 0 when TotalPatients is 0. The
        /// field's metadata is copied onto the result, and a failure is logged and yields null.
        /// </summary>
        private ChampViewModel CreerChampViewModel(ChampSpecialite champ, List<object> donneesPatients)
        {
            try
            {
                // Compter les patients avec ce champ rempli
                int patientsAvecChamp = donneesPatients
                    .Where(x =>
                    {
                        dynamic dynObj = x;
                        var donnees = (Dictionary<string, string>)dynObj.Donnees;
                        return donnees.ContainsKey(champ.Code);
                    })
                    .Select(x =>
                    {
                        dynamic dynObj = x;
                        var donnees = (Dictionary<string, string>)dynObj.Donnees;
                        return donnees[champ.Code];
                    })
                    .Count(v => !string.IsNullOrWhiteSpace(v) && v != "Aucun");

                // Calculer le pourcentage de remplissage
                double tauxRemplissage = TotalPatients > 0 ? (patientsAvecChamp * 100.0 / TotalPatients) : 0;

                // Extraire les valeurs pour ce champ
                var valeurs = donneesPatients
                    .Where(x =>
                    {
                        dynamic dynObj = x;
                        var donnees = (Dictionary<string, string>)dynObj.Donnees;
                        return donnees.ContainsKey(champ.Code);
                    })
                    .Select(x =>
                    {
                        dynamic dynObj = x;
                        var donnees = (Dictionary<string, string>)dynObj.Donnees;
                        return donnees[champ.Code];
                    })
                    .Where(v => !string.IsNullOrWhiteSpace(v) && v != "Aucun")
                    .Take(3) // Prendre seulement 3 exemples pour l'affichage
                    .ToList();

                return new ChampViewModel
                {
                    Code = champ.Code,
                    Libelle = champ.Libelle,
                    TypeChamp = champ.TypeChamp,
                    Obligatoire = champ.Obligatoire,
                    Aide = champ.Aide,
                    Valeur = $"{patientsAvecChamp} patients ({Math.Round(tauxRemplissage, 1)}%)"
                };
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"❌ Erreur CreerChampViewModel pour {champ.Code}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// A null result covers invalid JSON, null input and the JSON literal null alike.
        /// </summary>
        private Dictionary<string, string> ParseDonnees(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<Dictionary<string, string>>(json);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a StatistiqueChamp for a declared field from its non-blank values and fills the
        /// distribution by TypeChamp, compared case-sensitively. Any other type returns the
        /// statistic with counts only and an empty distribution, and a field with no values returns
        /// null. Exceptions reach CalculerStatistiques and end its remaining steps.
        /// </summary>
        private StatistiqueChamp CalculerStatChamp(ChampSpecialite champ, List<object> donnéesPatients)
        {
            var valeurs = donnéesPatients
                .Where(x => ((Dictionary<string, string>)((dynamic)x).Donnees).ContainsKey(champ.Code))
                .Select(x => ((Dictionary<string, string>)((dynamic)x).Donnees)[champ.Code])
                .Where(v => !string.IsNullOrWhiteSpace(v))
                .ToList();

            if (!valeurs.Any())
                return null;

            var stat = new StatistiqueChamp
            {
                Code = champ.Code,
                Libelle = champ.Libelle,
                TypeChamp = champ.TypeChamp,
                NombreValeurs = valeurs.Count,
                Distribution = new ObservableCollection<DistributionValeur>()
            };

            // Calculer selon le type
            switch (champ.TypeChamp)
            {
                case "Number":
                    CalculerStatNumerique(stat, valeurs);
                    break;

                case "ComboBox":
                case "Text":
                    CalculerStatCategorielle(stat, valeurs);
                    break;

                case "CheckBox":
                    CalculerStatBooleen(stat, valeurs);
                    break;
            }

            return stat;
        }

        /// <summary>
        /// Values that do not parse as double in the current culture are ignored, and nothing is
        /// set when none parse. Min and Max are rounded to one decimal before the span between them
        /// is measured.
        /// </summary>
        private void CalculerStatNumerique(StatistiqueChamp stat, List<string> valeurs)
        {
            var nombres = valeurs
                .Select(v => double.TryParse(v, out var n) ? n : (double?)null)
                .Where(n => n.HasValue)
                .Select(n => n.Value)
                .ToList();

            if (!nombres.Any())
                return;

            stat.Moyenne = Math.Round(nombres.Average(), 1);
            stat.Min = Math.Round(nombres.Min(), 1);
            stat.Max = Math.Round(nombres.Max(), 1);

            // Distribution par ranges si trop de valeurs différentes
            int range = (int)Math.Floor(stat.Min.Value);
            int rangeMax = (int)Math.Ceiling(stat.Max.Value) - range;

            // A span of at most 5 gets one entry per integer, truncating toward zero. Values 12,
            // 12.7 and 14 give '12' 2 (66.7%) and '14' 1 (33.3%).
            if (rangeMax <= 5)
            {
                // Afficher les valeurs exactes
                foreach (var group in nombres.GroupBy(n => (int)n).OrderBy(g => g.Key))
                {
                    stat.Distribution.Add(new DistributionValeur
                    {
                        Valeur = group.Key.ToString(),
                        Nombre = group.Count(),
                        Pourcentage = Math.Round(group.Count() * 100.0 / nombres.Count, 1)
                    });
                }
            }
            else
            {
                // Grouper par ranges
                int ecart = Math.Max(1, (int)Math.Ceiling((rangeMax + 1) / 5.0));
                // Wider spans use five buckets of width ecart = ceil((span + 1) / 5), so Min 10
                // and Max 30 give span 20, width 5 and buckets 10-14, 15-19, 20-24, 25-29 and
                // 30-34. A bucket takes values from debut up to but not including fin + 1, so 14.9
                // lands in 10-14. Empty buckets are not listed.
                for (int i = 0; i < 5; i++)
                {
                    int debut = range + (i * ecart);
                    int fin = debut + ecart - 1;

                    int count = nombres.Count(n => n >= debut && n < fin + 1);
                    if (count > 0)
                    {
                        stat.Distribution.Add(new DistributionValeur
                        {
                            Valeur = $"{debut}-{fin}",
                            Nombre = count,
                            Pourcentage = Math.Round(count * 100.0 / nombres.Count, 1)
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the ten most frequent exact values. Percentages are over all values, so when there
        /// are more than ten distinct values the listed ones sum below 100.
        /// </summary>
        private void CalculerStatCategorielle(StatistiqueChamp stat, List<string> valeurs)
        {
            var distribution = valeurs
                .GroupBy(v => v)
                .OrderByDescending(g => g.Count())
                .Take(10) // Top 10 valeurs les plus fréquentes
                .ToList();

            foreach (var group in distribution)
            {
                stat.Distribution.Add(new DistributionValeur
                {
                    Valeur = group.Key,
                    Nombre = group.Count(),
                    Pourcentage = Math.Round(group.Count() * 100.0 / valeurs.Count, 1)
                });
            }
        }

        /// <summary>
        /// 'true' in any case or '1' counts as Oui, and every other value, such as 'false', '0' or
        /// 'oui', counts as Non. So 'true', '1', 'no' give Oui 2 (66.7%) and Non 1 (33.3%). The
        /// list is non-empty, since CalculerStatChamp returns earlier otherwise.
        /// </summary>
        private void CalculerStatBooleen(StatistiqueChamp stat, List<string> valeurs)
        {
            var vrais = valeurs.Count(v => v.Equals("true", StringComparison.OrdinalIgnoreCase) || v == "1");
            var faux = valeurs.Count - vrais;

            stat.Distribution.Add(new DistributionValeur
            {
                Valeur = "Oui",
                Nombre = vrais,
                Pourcentage = Math.Round(vrais * 100.0 / valeurs.Count, 1)
            });

            stat.Distribution.Add(new DistributionValeur
            {
                Valeur = "Non",
                Nombre = faux,
                Pourcentage = Math.Round(faux * 100.0 / valeurs.Count, 1)
            });
        }
        /// <summary>
        /// Builds one antecedent summary per declared field, in Ordre order, with the same text
        /// layout as CreerStatistiquesAntecedent. It also adds DonneesBrutes with the number of
        /// patients holding a value and the full mention counts. A field with no mention after
        /// splitting gets the placeholder line, and a failure on one field is logged and leaves out
        /// only that field.
        /// </summary>
        private List<ChampViewModel> CreerStatistiquesAntecedents(List<ChampSpecialite> champsAntecedents, List<object> donneesPatients)
        {
            var statistiques = new List<ChampViewModel>();
            var champsOrdonnes = champsAntecedents.OrderBy(c => c.Ordre).ToList();
            foreach (var champ in champsOrdonnes)
            {
                try
                {
                    var valeurs = donneesPatients
                        .Where(x =>
                        {
                            dynamic dynObj = x;
                            var donnees = (Dictionary<string, string>)dynObj.Donnees;
                            return donnees.ContainsKey(champ.Code);
                        })
                        .Select(x =>
                        {
                            dynamic dynObj = x;
                            var donnees = (Dictionary<string, string>)dynObj.Donnees;
                            return donnees[champ.Code];
                        })
                        .Where(v => !string.IsNullOrWhiteSpace(v) && v != "Aucun")
                        .ToList();

                    // Extraire les maladies individuelles
                    var toutesMaladies = valeurs
                        .SelectMany(v => v.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                        .Select(v => v.Trim())
                        .Where(v => !string.IsNullOrWhiteSpace(v))
                        .ToList();

                    if (!toutesMaladies.Any())
                    {
                        statistiques.Add(new ChampViewModel
                        {
                            Code = champ.Code,
                            Libelle = champ.Libelle,
                            Valeur = $"Aucun antécédent ({TotalPatients} patients)"
                        });
                        continue;
                    }

                    var distribution = toutesMaladies
                        .GroupBy(v => v)
                        .OrderByDescending(g => g.Count())
                        .ToList();

                    // Créer un résumé
                    var sb = new System.Text.StringBuilder();
                    // The header divides by TotalPatients and counts the values kept above, one
                    // per record that holds the key.
                    sb.AppendLine($"{valeurs.Count} patients avec antécédents ({Math.Round(valeurs.Count * 100.0 / TotalPatients, 1)}%)");

                    var topAntecedents = Math.Min(5, distribution.Count);
                    for (int i = 0; i < topAntecedents; i++)
                    {
                        var item = distribution[i];
                        double pourcentage = Math.Round(item.Count() * 100.0 / TotalPatients, 1);
                        sb.AppendLine($"- {item.Key}: {item.Count()} ({pourcentage}%)");
                    }

                    if (distribution.Count > topAntecedents)
                    {
                        var autres = distribution.Skip(topAntecedents).Sum(g => g.Count());
                        double pourcentageAutres = Math.Round(autres * 100.0 / TotalPatients, 1);
                        sb.AppendLine($"- Autres: {autres} ({pourcentageAutres}%)");
                    }

                    var stat = new ChampViewModel
                    {
                        Code = champ.Code,
                        Libelle = champ.Libelle,
                        Valeur = sb.ToString(),
                        DonneesBrutes = new Dictionary<string, object>
                        {
                            { "patients_avec_antec", valeurs.Count },
                            { "distribution", distribution.ToDictionary(
                                g => g.Key,
                                g => g.Count()
                            )}
                        }
                    };
                    statistiques.Add(stat);
                    System.Diagnostics.Debug.WriteLine($"✅ {champ.Code}: {valeurs.Count} patients, {toutesMaladies.Count} mentions");
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"❌ Erreur antécédent {champ.Code}: {ex.Message}");
                }
            }

            return statistiques;
        }
    }
}
