/*
 * Produces fictional French patient records for testing. GenererPatients builds patients in memory
 * with identity fields, notes and one to eight consultations, all drawn from the shared seeded
 * _random and the lookup tables at the end of the class; nothing is saved there.
 * GenererDonneesSpecialite instead loads the patients already in the context, fills each one's
 * DonneesSpecialite with a JSON dictionary of gynecological or cardiological fields chosen by sex,
 * and saves once. The specialty helpers use the Random they are handed, so the two paths draw from
 * separate streams. Every draw advances its stream, so adding, removing or reordering a draw
 * changes all later values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PatientManager.Models;

namespace PatientManager.Helpers
{
    /// <summary>
    /// All members are static, so _random and the tables are set up once per process, and earlier
    /// calls in the same run shift the values later calls receive.
    /// </summary>
    public static class TestDataGenerator
    {
        // Remplir DonneesSpecialite pour les patients existants
        public static void GenererDonneesSpecialite(PatientManagerContext context)
        {
            // Loads all patients at once; the loop edits these same objects, and the single
            // SaveChanges at the end writes them.
            var patients = context.Patients.ToList();
            // A local generator with seed 42, separate from the static _random, so runs over the
            // same patients in the same order draw the same sequence; the order the query returns
            // decides which patient gets which values.
            var random = new Random(42);
            
            Console.WriteLine("=== GÉNÉRATION DONNÉES SPÉCIALITÉ ===");
            Console.WriteLine($"Patients trouvés : {patients.Count}");
            
            int count = 0;
            foreach (var patient in patients)
            {
                // Stays null for any Sexe other than exactly "F" or "H", including null or
                // lowercase, so those patients are skipped and keep their current
                // DonneesSpecialite.
                Dictionary<string, string>? donneesSpe = null;

                // Femmes : donnees gynéco
                if (patient.Sexe == "F")
                {
                    donneesSpe = GenererDonneesGyneco(patient.Age, random);
                }
                // Hommes : donnees cardio
                else if (patient.Sexe == "H")
                {
                    donneesSpe = GenererDonneesCardio(patient.Age, random);
                }

                // Both generators always add keys, so in practice this only filters out the null
                // case.
                if (donneesSpe != null && donneesSpe.Count > 0)
                {
                    // Stored as a JSON object whose values are all strings, e.g.
                    // {"gestite":"2","parite":"1",...}, replacing any earlier value.
                    patient.DonneesSpecialite = System.Text.Json.JsonSerializer.Serialize(donneesSpe);
                    count++;
                    
                    // count is incremented before this test, so the first five patients that
                    // received data are printed, not the first five loaded.
                    if (count <= 5) // Afficher les 5 premiers
                    {
                        Console.WriteLine($"Patient {patient.NomComplet}:");
                        Console.WriteLine($"  Médicaux: {donneesSpe.GetValueOrDefault("antecedents_medicaux")}");
                        Console.WriteLine($"  Chirurgicaux: {donneesSpe.GetValueOrDefault("antecedents_chirurgicaux")}");
                    }
                }
            }

            // Called once after the loop, so all edits are written together and the total is
            // printed only after the save returns.
            context.SaveChanges();
            Console.WriteLine($"✅ {count} patients ont maintenant des données !");
        }

        // Générer des données cardiologie réalistes
        private static Dictionary<string, string> GenererDonneesCardio(int age, Random random)
        {
            var donnees = new Dictionary<string, string>();

            // Tension : varie selon l'âge
            int tensionSystolique = age < 40 ? 120 : (age < 60 ? 130 : 140);
            // Base 120 under 40, 130 from 40 to 59 and 140 from 60, plus an offset from -20 to 29
            // because Next excludes its upper bound; e.g. age 45 gives 110 to 159.
            donnees["tension_systolique"] = (tensionSystolique + random.Next(-20, 30)).ToString();

            int tensionDiastolique = age < 40 ? 75 : (age < 60 ? 80 : 85);
            // Same scheme for diastolic: base 75, 80 or 85 plus -15 to 19, so age 65 gives 70 to
            // 104, drawn independently of the systolic value.
            donnees["tension_diastolique"] = (tensionDiastolique + random.Next(-15, 20)).ToString();

            // Fréquence cardiaque : 55-100 bpm
            donnees["frequence_cardiaque"] = random.Next(55, 101).ToString();

            // Antécédents cardiovasculaires
            donnees["antecedents_medicaux"] = GenererAntecedentsMedicaux(age, random, "cardio");
            // Drawn after the medical history from the same stream; both return "Aucun" when
            // nothing is picked, so the key is always present.
            donnees["antecedents_chirurgicaux"] = GenererAntecedentsChirurgicaux(age, random, "cardio");
            return donnees;
        }

        /// <summary>
        /// Builds nombre patients, 40 by default, from the shared _random; zero or a negative count
        /// returns an empty list. A second call in the same process continues the stream, so it
        /// yields different patients than the first.
        /// </summary>
        public static List<Patient> GenererPatients(int nombre = 40)
        {
            var patients = new List<Patient>();

            for (int i = 0; i < nombre; i++)
            {
                var patient = GenererPatient(i);
                patients.Add(patient);
            }

            return patients;
        }

        private static Patient GenererPatient(int index)
        {
            var sexe = _random.Next(2) == 0 ? "H" : "F";
            var nom = Noms[_random.Next(Noms.Length)];
            var prenom = Prenoms[_random.Next(Prenoms.Length)];
            // Age is 18 to 84; the birth date is that many years back shifted by -180 to 179 days,
            // so the age implied by the date can be a year off from the drawn age, which is
            // otherwise used only by GenererNotes.
            var age = _random.Next(18, 85);
            var dateNaissance = DateTime.Now.AddYears(-age).AddDays(_random.Next(-180, 180));
            var ville = Villes[_random.Next(Villes.Length)];

            // Initializers run top to bottom, each drawing from _random in turn. The address takes
            // a number 1 to 199, another surname as street, a postal code 10000 to 99998 and the
            // city; the phone is "0", then 6 or 7, then eight digits, ten characters in all.
            var patient = new Patient
            {
                Nom = nom,
                Prenom = prenom,
                DateNaissance = dateNaissance,
                Sexe = sexe,
                Adresse = $"{_random.Next(1, 200)} rue {Noms[_random.Next(Noms.Length)]}, {_random.Next(10000, 99999)} {ville}",
                Telephone = $"0{_random.Next(6, 8)}{_random.Next(10000000, 99999999)}",
                Email = $"{prenom.ToLower()}.{nom.ToLower()}@email.example",
                NumeroSecuriteSociale = GenererNumeroSecu(sexe, dateNaissance),
                GroupeSanguin = GroupesSanguins[_random.Next(GroupesSanguins.Length)],
                DateCreation = DateTime.Now.AddDays(-_random.Next(1, 730)),
                Notes = GenererNotes(age),
                Consultations = new List<Consultation>()
            };

            // Ajouter 1 à 8 consultations par patient
            int nombreConsultations = _random.Next(1, 9);
            // Next(1, 9) gives 1 to 8 consultations; they are built after the patient object so
            // each can read its fields.
            for (int i = 0; i < nombreConsultations; i++)
            {
                // Dates are drawn independently per consultation, so the list is in creation
                // order, not date order.
                patient.Consultations.Add(GenererConsultation(patient, i));
            }

            return patient;
        }

        private static Consultation GenererConsultation(Patient patient, int index)
        {
            // Date dans les 2 dernières années
            var dateConsultation = DateTime.Now.AddDays(-_random.Next(0, 730))
                                                .AddHours(_random.Next(8, 18));

            // The consultation date is now minus 0 to 729 days plus 8 to 17 hours added to the
            // current time of day. A diagnosis is then picked by position among the dictionary
            // keys, followed by one of its treatments.
            var diagnosticIndex = _random.Next(DiagnosticsEtTraitements.Count);
            var diagnostic = DiagnosticsEtTraitements.Keys.ElementAt(diagnosticIndex);
            var traitements = DiagnosticsEtTraitements[diagnostic];
            // Every diagnosis in the table has two treatments, a medication line and a lifestyle
            // line, each equally likely.
            var traitement = traitements[_random.Next(traitements.Length)];

            // Initializer order sets draw order here too. ExamensPrescrits is set when Next(10) is
            // 7, 8 or 9, about 30%, and DateModification when it is 8 or 9, about 20%, at 1 to 6
            // days later; the inner draw happens only in those cases.
            var consultation = new Consultation
            {
                PatientId = patient.Id,
                DateConsultation = dateConsultation,
                Motif = Motifs[_random.Next(Motifs.Length)],
                Symptomes = GenererSymptomes(),
                Diagnostic = diagnostic,
                Traitement = traitement,
                ExamensPrescrits = _random.Next(10) > 6 ?
                    ExamensComplementaires[_random.Next(ExamensComplementaires.Length)] : null,
                Notes = GenererNotesConsultation(),
                DateCreation = dateConsultation,
                DateModification = _random.Next(10) > 7 ?
                    dateConsultation.AddDays(_random.Next(1, 7)) : null,
                EstValidee = _random.Next(10) > 2, // 70% validées
                DateValidation = null,
                ValidePar = null
            };
         
            // Ajouter validation pour les consultations validées
            if (consultation.EstValidee)
            {
                // Validation falls 1 to 47 hours after the consultation; unvalidated consultations
                // keep both fields null.
                consultation.DateValidation = dateConsultation.AddHours(_random.Next(1, 48));
                consultation.ValidePar = 1; // Premier utilisateur (médecin test)
            }

            return consultation;
        }

        /// <summary>
        /// Builds a space-separated number: a man born in March 1980 starts "1 80 03", any other
        /// sexe gives 2. Then come a region 01 to 95, two groups 001 to 998 zero-padded by D3, and
        /// a key from 10 to 98 drawn at random.
        /// </summary>
        private static string GenererNumeroSecu(string sexe, DateTime dateNaissance)
        {
            // Format: 1 ou 2 (sexe) + AA + MM + region + 3 chiffres + 3 chiffres + clé
            var sexeCh = sexe == "H" ? "1" : "2";
            var anneeNaiss = dateNaissance.ToString("yy");
            var mois = dateNaissance.ToString("MM");
            var region = _random.Next(1, 96).ToString("D2");
            var code = _random.Next(1, 999).ToString("D3");
            var serie = _random.Next(1, 999).ToString("D3");
            var cle = _random.Next(10, 99);

            return $"{sexeCh} {anneeNaiss} {mois} {region} {code} {serie} {cle}";
        }

        /// <summary>
        /// Each check always consumes one draw and one more when it passes: a fixed line over 60,
        /// allergies when Next(10) is 8 or 9 (20%), family history at 9 (10%), background treatment
        /// at 20%.
        /// </summary>
        private static string? GenererNotes(int age)
        {
            var notes = new List<string>();

            if (age > 60)
                notes.Add("Patient âgé, surveillance renforcée");
            if (_random.Next(10) > 7)
                notes.Add("Allergies : " + new[] { "Pénicilline", "Aspirine", "Pollen", "Acariens" }[_random.Next(4)]);
            if (_random.Next(10) > 8)
                notes.Add("Antécédents familiaux : " + new[] { "Diabète", "Hypertension", "Cancer", "Maladies cardiovasculaires" }[_random.Next(4)]);
            if (_random.Next(10) > 7)
                notes.Add("Traitement de fond : " + new[] { "Hypertension", "Diabète", "Cholestérol", "Asthme" }[_random.Next(4)]);

            // Lines are joined with newlines; null rather than an empty string when none apply.
            return notes.Count > 0 ? string.Join("\n", notes) : null;
        }

        private static string GenererSymptomes()
        {
            // Makes 1 to 3 draws and drops repeats, so the result can hold fewer lines than draws
            // but never none, since the first draw is always kept.
            var nombreSymptomes = _random.Next(1, 4);
            var symptomesChoisis = new List<string>();

            for (int i = 0; i < nombreSymptomes; i++)
            {
                var symptome = Symptomes[_random.Next(Symptomes.Length)];
                if (!symptomesChoisis.Contains(symptome))
                    symptomesChoisis.Add(symptome);
            }

            return string.Join("\n", symptomesChoisis);
        }

        private static string? GenererNotesConsultation()
        {
            var notesOptions = new[]
            {
                "Patient coopératif, bon suivi du traitement",
                "À revoir dans 1 mois pour contrôle",
                "Évolution favorable",
                "Persistance des symptômes malgré traitement",
                "Bonne observance thérapeutique",
                "Consultation de suivi programmée",
                "Patient informé des effets secondaires possibles",
                "Arrêt de travail prescrit",
                null,
                null // Plus de chance de null
            };

            // Two of the ten entries are null, so about one consultation in five has no notes.
            return notesOptions[_random.Next(notesOptions.Length)];
        }

        // ========== DONNÉES GYNÉCOLOGIQUES ÉTENDUES ==========
        private static Dictionary<string, string> GenererDonneesGyneco(int age, Random random)
        {
            var donnees = new Dictionary<string, string>();

            // GestitÉ (0 à 6)
            int gestite = random.Next(0, 7);
            // gestite is 0 to 6; parite is then 0 to gestite inclusive, so it never exceeds it,
            // and no draw is made for parite when gestite is 0.
            donnees["gestite"] = gestite.ToString();

            // Parité (nombre d'enfants) : cohérent avec gestité
            int parite = gestite > 0 ? random.Next(0, gestite + 1) : 0;
            donnees["parite"] = parite.ToString();

            // Âge premières règles (9-16 ans)
            if (age >= 12)
            {
                // Distribution : 12-13 ans majoritaire
                int ageRegles;
                // Below 90 it picks from agesCommuns, where 12 and 13 appear twice, giving each a
                // 1 in 3 chance and 11 or 14 a 1 in 6 chance. Otherwise it is 9 or 10, or 15 or
                // 16, each side half the time.
                if (random.Next(100) < 90)
                {
                    // 90% entre 11 et 14 ans
                    int[] agesCommuns = { 11, 12, 12, 13, 13, 14 };
                    ageRegles = agesCommuns[random.Next(agesCommuns.Length)];
                }
                else
                {
                    // 10% précoces ou tardifs
                    ageRegles = random.Next(2) == 0 ? random.Next(9, 11) : random.Next(15, 17);
                }
                // Stored only from age 12; the next step reads it back from the dictionary rather
                // than the local variable.
                donnees["age_premiers_regles"] = ageRegles.ToString();
            }

            // Âge premier rapport
            if (age >= 18)
            {
                // Après l'âge des premières règles + 2-4 ans
                if (donnees.ContainsKey("age_premiers_regles") && int.TryParse(donnees["age_premiers_regles"], out int premiersReglesAge))
                {
                    // Adds 2 to 4 years to the first-period age and raises the result to at least
                    // 15: 11 + 2 = 13 is stored as 15, while 14 + 4 = 18 stays 18.
                    int premierRapport = premiersReglesAge + random.Next(2, 5);
                    donnees["age_premier_rapport"] = Math.Max(15, premierRapport).ToString();
                }
                else
                {
                    // Used only when no first-period age is stored; draws 16 to 25.
                    donnees["age_premier_rapport"] = random.Next(16, 26).ToString();
                }
            }

            // Contraception (15-49 ans)
            if (age >= 15 && age < 50)
            {
                string[] methodes = { "Aucune", "Pilule", "Stérilet", "Implant", "Préservatif" };
                // Ages 15 to 49 get one of five methods with equal chance; other ages get "Non
                // applicable", so the key is always set.
                donnees["contraception"] = methodes[random.Next(methodes.Length)];
            }
            else
            {
                donnees["contraception"] = "Non applicable";
            }

            // Ménopause (>50 ans, avec variabilité)
            bool menopausee = age >= 50 && random.Next(100) < 70; // 70% des >50 ans sont ménopausées
            // The 70% draw happens only from age 50 because && short-circuits, so younger patients
            // consume one fewer value. Stored as the strings "true" or "false".
            donnees["menopausee"] = menopausee ? "true" : "false";

            // Antécédents médicaux gynécologiques
            donnees["antecedents_medicaux"] = GenererAntecedentsMedicaux(age, random, "gyneco");

            // Antécédents chirurgicaux gynécologiques
            donnees["antecedents_chirurgicaux"] = GenererAntecedentsChirurgicaux(age, random, "gyneco");

            // Keys present depend on age, so readers must allow for missing age_premiers_regles or
            // age_premier_rapport.
            return donnees;
        }

        // Antécédents médicaux spécifiques par spécialité
        private static string GenererAntecedentsMedicaux(int age, Random random, string specialite)
        {
            var antecedents = new List<string>();

            // specialite must be exactly "gyneco" or "cardio"; any other value draws nothing and
            // returns "Aucun".
            if (specialite == "gyneco")
            {
                // Gynécologie : Pathologies spécifiques
                string[] pathologiesGyneco = {
                    "Endométriose", "Syndrome des ovaires polykystiques (SOPK)", "Fibromes utérins",
                    "Kystes ovariens", "Infection urinaire récidivante", "Mycose vaginale chronique",
                    "HPV", "Allergie latex", "Migraines cataméniales", "Syndrome prémenstruel sévère"
                };

                // 40% de chance d'avoir une pathologie gynéco
                if (random.Next(100) < 40)
                    antecedents.Add(pathologiesGyneco[random.Next(pathologiesGyneco.Length)]);

                // +age > 40 : autres pathologies courantes
                if (age > 40)
                {
                    string[] pathologiesCommunes = { "Hypertension artérielle", "Hypercholestérolémie", "Diabète type 2", "Ostéoporose", "Hypothyroïdie" };
                    // Only patients over 40 reach this draw, so they consume one more value from
                    // random.
                    if (random.Next(100) < 30)
                        antecedents.Add(pathologiesCommunes[random.Next(pathologiesCommunes.Length)]);
                }
            }
            else if (specialite == "cardio")
            {
                // Cardiologie : Pathologies cardiovasculaires
                string[] pathologiesCardio = {
                    "Hypertension artérielle", "Hypercholestérolémie", "Diabète type 2", "Obésité",
                    "Apnée du sommeil", "Tabagisme", "Alcoolisme", "Insuffisance cardiaque",
                    "Arythmie", "Maladie coronarienne"
                };

                // Zero, one or two draws with replacement; a repeated pick is removed by Distinct
                // below, so two draws may yield one entry.
                int nbAntecedents = random.Next(0, 3); // 0-2 pathologies
                for (int i = 0; i < nbAntecedents; i++)
                    antecedents.Add(pathologiesCardio[random.Next(pathologiesCardio.Length)]);
            }

            // Distinct keeps the first occurrence order; entries are joined with "; ", e.g.
            // "Tabagisme; Arythmie", and an empty list gives "Aucun".
            return antecedents.Count > 0 ? string.Join("; ", antecedents.Distinct()) : "Aucun";
        }

        // Antécédents chirurgicaux spécifiques par spécialité
        private static string GenererAntecedentsChirurgicaux(int age, Random random, string specialite)
        {
            var antecedents = new List<string>();

            if (specialite == "gyneco")
            {
                // Gynécologie : Interventions gynécologiques
                string[] interventionsGyneco = {
                    "Césarienne", "Hystéroscopie", "Conisation", "Exérèse de kyste ovarien",
                    "Myomectomie", "Hystérectomie", "Cure de prolapsus", "Chirurgie mammaire (biopsie, tumorectomie)",
                    "Ligature des trompes", "IVG chirurgicale"
                };

                // Probabilité : 2% par année d'âge, plafonnée à 80%
                int probabilite = Math.Min(age * 2, 80);
                // The chance is twice the age in percent, capped at 80: age 25 gives 50%, 40 and
                // over give 80%. On success 1 or 2 interventions are drawn, repeats removed at the
                // end.
                if (random.Next(100) < probabilite)
                {
                    int nbIntervention = random.Next(1, 3); // 1-2 interventions
                    for (int i = 0; i < nbIntervention; i++)
                        antecedents.Add(interventionsGyneco[random.Next(interventionsGyneco.Length)]);
                }

                // Interventions générales également possibles
                if (age > 40)
                {
                    string[] interventionsGenerales = {
                        "Appendicectomie", "Chirurgie de la vésicule biliaire", "Pose de prothèse (hanche, genou)",
                        "Chirurgie thyroïdienne", "Cataracte"
                    };
                    // Over 40, an extra 20% chance of one general intervention, drawn from a list
                    // separate from the cardiology one.
                    if (random.Next(100) < 20)
                        antecedents.Add(interventionsGenerales[random.Next(interventionsGenerales.Length)]);
                }
            }
            else if (specialite == "cardio")
            {
                // Cardiologie : Interventions cardiovasculaires
                string[] interventionsCardio = {
                    "Pontage coronarien", "Angioplastie", "Pacemaker", "Chirurgie valvulaire",
                    "Ablation par cathéter", "Défibrillateur implantable", "Endartériectomie carotidienne",
                    "Chirurgie de l'anévrisme aortique"
                };

                // Probabilité augmente avec l'âge (plus de 40 ans)
                int probabilitePlus40 = Math.Min((age - 40) * 3, 50);
                // Three points per year over 40, capped at 50: age 50 gives 30%, 57 and over give
                // 50%. At 40 or below the value is zero or negative and, thanks to &&, no number
                // is drawn.
                if (probabilitePlus40 > 0 && random.Next(100) < probabilitePlus40)
                    antecedents.Add(interventionsCardio[random.Next(interventionsCardio.Length)]);

                // Interventions générales communes
                string[] interventionsGenerales = {
                    "Appendicectomie", "Hernie", "Cholecystectomie", "Prostatectomie", "Chirurgie orthopédique"
                };
                // Applies at any age with a 30% chance, after the age-dependent cardiac draw.
                if (random.Next(100) < 30)
                    antecedents.Add(interventionsGenerales[random.Next(interventionsGenerales.Length)]);
            }

            // Same joining as the medical history, so both fields read "Aucun" when empty.
            return antecedents.Count > 0 ? string.Join("; ", antecedents.Distinct()) : "Aucun";
        }

        // Données
        private static readonly Random _random = new Random(42); // Seed fixe pour reproductibilité

        /// <summary>
        /// Lookup tables used by the generators; their lengths bound each Next call, so adding or
        /// removing entries changes which entry every seeded draw selects.
        /// </summary>
        private static readonly string[] Noms = new[]
        {
            "Martin", "Bernard", "Dubois", "Thomas", "Robert", "Petit", "Durand", "Leroy",
            "Moreau", "Simon", "Laurent", "Lefebvre", "Michel", "Garcia", "David", "Bertrand",
            "Roux", "Vincent", "Fournier", "Morel", "Girard", "Andre", "Lefevre", "Mercier",
            "Dupont", "Lambert", "Bonnet", "Francois", "Martinez", "Legrand", "Garnier",
            "Faure", "Rousseau", "Blanc", "Guerin", "Muller", "Henry", "Roussel", "Nicolas", "Perrin"
        };

        private static readonly string[] Prenoms = new[]
        {
            "Jean", "Marie", "Pierre", "Sophie", "Michel", "Isabelle", "Philippe", "Nathalie",
            "Alain", "Sylvie", "Jacques", "Christine", "Bernard", "Françoise", "Claude", "Catherine",
            "François", "Monique", "Daniel", "Patricia", "André", "Nicole", "René", "Anne",
            "Georges", "Martine", "Louis", "Brigitte", "Paul", "Jacqueline", "Robert", "Véronique",
            "Marc", "Sandrine", "Laurent", "Céline", "Olivier", "Stéphanie", "Pascal", "Valérie"
        };

        private static readonly string[] Villes = new[]
        {
            "Paris", "Lyon", "Marseille", "Toulouse", "Nice", "Nantes", "Strasbourg", "Montpellier",
            "Bordeaux", "Lille", "Rennes", "Reims", "Le Havre", "Saint-Étienne", "Toulon", "Grenoble"
        };

        /// <summary>
        /// Eight ABO and Rh groups, each equally likely.
        /// </summary>
        private static readonly string[] GroupesSanguins = new[] { "A+", "A-", "B+", "B-", "AB+", "AB-", "O+", "O-" };

        private static readonly string[] Motifs = new[]
        {
            "Consultation de routine", "Douleurs abdominales", "Fatigue persistante", "Maux de tête fréquents",
            "Toux et fièvre", "Douleurs articulaires", "Problèmes digestifs", "Suivi hypertension",
            "Contrôle diabète", "Troubles du sommeil", "Anxiété et stress", "Douleurs dorsales",
            "Problèmes respiratoires", "Vertiges", "Éruption cutanée"
        };

        private static readonly string[] Symptomes = new[]
        {
            "Fatigue généralisée, perte d'appétit", "Douleurs localisées, sensibilité au toucher",
            "Nausées, vomissements occasionnels", "Essoufflement à l'effort", "Toux sèche persistante",
            "Fièvre modérée (38-38.5°C)", "Maux de tête frontaux", "Douleurs articulaires matinales",
            "Troubles du transit intestinal", "Palpitations, sensation d'oppression", "Insomnie, réveils nocturnes",
            "Vertiges au lever", "Douleurs thoraciques intermittentes", "Éruption cutanée prurigineuse",
            "Douleurs lombaires irradiantes"
        };

        /// <summary>
        /// Each diagnosis maps to its treatment options; treatments separate lines with \n, as
        /// notes and symptoms do.
        /// </summary>
        private static readonly Dictionary<string, string[]> DiagnosticsEtTraitements = new(){
            {"Hypertension artérielle", new[] {
                "Amlodipine 5mg - 1 comprimé le matin\nRamipril 5mg - 1 comprimé le soir",
                "Régime hyposodé strict\nActivité physique régulière 30min/jour"
            }},
            {"Diabète type 2", new[] {
                "Metformine 500mg - 1 comprimé matin et soir\nContrôle glycémique régulier",
                "Régime équilibré, limitation des sucres rapides\nSuivi diététique mensuel"
            }},
            {"Rhinopharyngite aiguë", new[] {
                "Paracétamol 1000mg - 3 fois par jour si douleur\nDoliprane sirop si besoin",
                "Repos pendant 3-5 jours\nHydratation abondante\nLavages de nez réguliers"
            }},
            {"Gastro-entérite virale", new[] {
                "Smecta - 3 sachets par jour\nUltra-levure 2 gélules matin et soir",
                "Réhydratation orale\nRégime sans résidu pendant 48h\nRepos"
            }},
            {"Lombalgie commune", new[] {
                "Ibuprofène 400mg - 3 fois par jour pendant 5 jours\nDécontractant musculaire si besoin",
                "Repos relatif\nApplications de chaleur\nKinésithérapie si persistance"
            }},
            {"Anxiété généralisée", new[] {
                "Alprazolam 0.25mg - 1 comprimé si besoin (max 3/jour)\nConsultation psychologue recommandée",
                "Exercices de relaxation\nMéditation pleine conscience\nActivité physique régulière"
            }},
            {"Migraine", new[] {
                "Sumatriptan 50mg - 1 comprimé dès début crise\nParacétamol 1000mg en relais",
                "Identification facteurs déclenchants\nÉviter stress et manque de sommeil"
            }},
            {"Infection urinaire", new[] {
                "Ciprofloxacine 500mg - 2 fois par jour pendant 3 jours\nAntalgique si douleurs",
                "Hydratation importante (2L/jour)\nÉCBU de contrôle dans 7 jours"
            }},
            {"Bronchite aiguë", new[] {
                "Amoxicilline 1g - 3 fois par jour pendant 7 jours\nSirop expectorant",
                "Repos\nHydratation\nInhalations\nArrêt du tabac"
            }},
            {"Dermatite de contact", new[] {
                "Crème corticoïde locale 2 applications/jour\nAntihistaminique si prurit important",
                "Éviction de l'allergène\nHydratation cutanée\nConsultation allergologue si récidive"
            }},
            {"Hypercholestérolémie", new[] {
                "Atorvastatine 10mg - 1 comprimé le soir\nBilan lipidique dans 3 mois",
                "Régime pauvre en graisses saturées\nActivité physique régulière\nArrêt tabac"
            }},
            {"Asthme", new[] {
                "Ventoline (Salbutamol) - 2 bouffées si besoin\nCorticoïdes inhalés quotidiens",
                "Peak-flow quotidien\nÉviction allergènes\nConsultation pneumologue annuelle"
            }},
            {"Arthrose du genou", new[] {
                "Paracétamol 1g - 3 fois par jour\nAnti-inflammatoire en cure courte si poussée",
                "Kinésithérapie\nPerte de poids si surcharge\nActivité physique adaptée"
            }},
            {"Reflux gastro-œsophagien", new[] {
                "Oméprazole 20mg - 1 gélule le matin à jeun\nGaviscon si besoin après repas",
                "Surélévation tête de lit\nRepas fractionnés\nÉviter aliments gras et épicés"
            }},
            {"Syndrome grippal", new[] {
                "Paracétamol 1000mg - 3 fois par jour\nVitamine C\nRepos",
                "Isolement 48h\nHydratation\nSurveillance température\nConsultation si aggravation"
            }}
        };

        /// <summary>
        /// Picked for about 30% of consultations.
        /// </summary>
        private static readonly string[] ExamensComplementaires = new[]
        {
            "Bilan sanguin complet (NFS, CRP, VS)", "Glycémie à jeun", "Bilan lipidique complet",
            "Radio thorax de face", "Échographie abdominale", "ECG de repos",
            "ECBU (examen cytobactériologique urine)", "TSH (bilan thyroïdien)", "Créatininémie, clairance",
            "Hémoglobine glyquée (HbA1c)", "Radio lombaire face + profil", "Échographie cardiaque",
            "IRM lombaire", "Scanner thoracique", "Spirométrie (EFR)"
        };
    }
}
