/*
 * Validates signed licence keys, stores them, and answers questions about the licence currently
 * flagged active in the database. A key has the form "payload.signature", with both parts in
 * Base64. EnregistrerLicence checks the RSA SHA-256 signature, then checks the application name,
 * client identifier, machine id and end date in the payload. It then adds the days left on the
 * current licence, deactivates that licence and saves the new one. The other methods read the
 * active licence to report validity, expiry, email and options, and every public method turns
 * exceptions into false or null.
 */
using PatientManager.Helpers;
using PatientManager.Models;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Globalization;

namespace PatientManager.Services
{
    public class LicenceService
    {
        /// <summary>
        /// Shared database context; each method returns false or null when it is null instead of
        /// querying.
        /// </summary>
        private readonly PatientManagerContext _context;

        // 🔑 Clé publique RSA (doit être générée avec la clé privée du générateur)
        private const string PublicKeyXml = "<RSAKeyValue><Modulus>s7oIi/JUQO7FQi700h3M6gsdgtFXqqzS1lrJ8ACe2zSJYnuYZHLkrzKfNZzCaT2024ER/H3brxyS5gWm8oyMq2kiO1YGsdV2ANYnSvfvYEdbwNf2E3QCFak+CJAyKAwlZ5HbDaaLnMRW/m/73B7H62CnddcQo/jrjQJ8sD9eFe8Ra0ZIV9Btx9X7YY389wiIN7N8B8Qc/xW0LSrA1dyf5oj+GMqp00Vu6TjbyAWG0ir0yHkV9zkardbHLnHZioLjwVWqVuqFMaskmSOhVkPxsqI3vfu1C7GZewgWgTatt5hmpAjUYuzjetmT7IqliOx7RhkTgiJUW4VRPRCRzw94VQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        // Nom de l'application attendu dans la licence
        private const string ApplicationName = "PATIENTMANAGER";

        public LicenceService(PatientManagerContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Vérifie si la licence actuelle est valide
        /// </summary>
        public bool VerifierLicence()
        {
            if (_context == null)
                return false;

            try
            {
                // When several rows are flagged active, this takes the one with the latest
                // expiration.
                var licenceActive = _context.Licences
                    .OrderByDescending(l => l.DateExpiration)
                    .FirstOrDefault(l => l.EstActive);

                if (licenceActive == null)
                    return false;

                // Mettre à jour la date du dernier contrôle
                licenceActive.DernierControle = DateTime.Now;
                // The control timestamp is saved before the expiry comparison, so it is updated
                // even when the licence turns out to be expired.
                _context.SaveChanges();

                // Vérifier si la licence n'est pas expirée
                return DateTime.Now <= licenceActive.DateExpiration;
            }
            catch (Exception)
            {
                // Any query or save failure is reported as an invalid licence.
                return false;
            }
        }

        /// <summary>
        /// Retourne la date d'expiration de la licence active
        /// </summary>
        public DateTime? ObtenirDateExpiration()
        {
            try
            {
                if (_context == null)
                    return null;

                var licenceActive = _context.Licences
                    .OrderByDescending(l => l.DateExpiration)
                    .FirstOrDefault(l => l.EstActive);

                return licenceActive?.DateExpiration;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GetEmailDeLaLicence()
        {
            try
            {
                if (_context == null)
                    return null;

                var licenceActive = _context.Licences
                    .FirstOrDefault(l => l.EstActive);                

                return licenceActive?.EmailClient;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Enregistre une nouvelle licence
        /// Gère automatiquement le cumul des jours restants
        /// </summary>
        public bool EnregistrerLicence(string cleLicence, string identifiantClient, string informationsClient, string mail)
        {
            try
            {
                if (_context == null)
                    return false;

                // Séparer payload et signature
                var parts = cleLicence.Split('.');
                // The key must contain exactly one dot: "AAA.BBB" gives two parts, while "AAA" or
                // "A.B.C" is rejected.
                if (parts.Length != 2)
                    return false;

                byte[] payloadBytes, signatureBytes;
                try
                {
                    // Malformed Base64 in either part rejects the key here with false.
                    payloadBytes = Convert.FromBase64String(parts[0]);
                    signatureBytes = Convert.FromBase64String(parts[1]);
                }
                catch (Exception)
                {
                    return false;
                }

                // Vérifier la signature RSA
                using (var rsa = new RSACryptoServiceProvider(2048))
                {
                    rsa.FromXmlString(PublicKeyXml);
                    // The signature covers the raw payload bytes and is checked before anything is
                    // decoded, so the field checks below only run on payloads signed with the
                    // private key matching PublicKeyXml.
                    if (!rsa.VerifyData(payloadBytes, CryptoConfig.MapNameToOID("SHA256"), signatureBytes))
                        return false;

                    // Décoder le payload (format: "APPNAME|IDCLIENT|MACHINEID|yyyymmdd|OPTS=...")
                    string payload = Encoding.UTF8.GetString(payloadBytes);
                    var champs = payload.Split('|');

                    // At least four pipe-separated fields are required; everything after the
                    // fourth is rejoined with '|' into optionsCsv, so "APP|ID|M|D|A,B" yields
                    // "A,B" and a key with only four fields yields an empty string.
                    if (champs.Length < 4)
                        return false;

                    string applicationFromKey = champs[0];
                    string identifiantFromKey = champs[1];
                    string machineIdFromKey = champs[2];
                    string dateKeyStr = champs[3];

                    // Récupérer les options CSV si elles existent (5ème partie optionnelle)
                    string optionsCsv = champs.Length > 4 ? string.Join("|", champs.Skip(4)) : "";

                    // 🔍 Vérifier l'APPNAME
                    if (!string.Equals(applicationFromKey, ApplicationName, StringComparison.OrdinalIgnoreCase))
                        return false;

                    // 🔍 Vérifier l'identifiant client
                    if (!string.Equals(identifiantFromKey, identifiantClient, StringComparison.OrdinalIgnoreCase))
                        return false;

                    // 🔍 Vérifier le MachineId
                    string machineIdActuel = MachineIdHelper.GetMachineId();
                    // Binds the key to the current machine: a key carrying another machine id is
                    // rejected.
                    if (!string.Equals(machineIdFromKey, machineIdActuel, StringComparison.OrdinalIgnoreCase))
                        return false;

                    // Date de fin de validité incluse dans la clé
                    DateTime dateFinValidite;
                    // Only an exact eight-digit year, month, day string parsed with the invariant
                    // culture is accepted, and the result is midnight of that day.
                    if (!DateTime.TryParseExact(dateKeyStr, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateFinValidite))
                        return false;

                    // 📅 GESTION DU CUMUL DES JOURS
                    // Récupérer la licence active actuelle s'il y en a une
                    var licenceActiveActuelle = _context.Licences
                        .OrderByDescending(l => l.DateExpiration)
                        .FirstOrDefault(l => l.EstActive);

                    // Calculer les jours restants de la licence actuelle
                    int joursRestantsActuels = 0;
                    if (licenceActiveActuelle != null)
                    {
                        // Dates are compared without their time of day, so a licence expiring
                        // today or earlier contributes no days.
                        if (licenceActiveActuelle.DateExpiration.Date > DateTime.Today)
                        {
                            // Example: if the active licence expires 10 days after today,
                            // joursRestantsActuels is 10 and the new end date moves 10 days later.
                            joursRestantsActuels = (licenceActiveActuelle.DateExpiration.Date - DateTime.Today).Days;
                        }
                    }

                    // Ajouter les jours restants à la nouvelle date d'expiration
                    dateFinValidite = dateFinValidite.AddDays(joursRestantsActuels);

                    // Désactiver l'ancienne licence
                    if (licenceActiveActuelle != null)
                    {
                        // Only the row selected above is deactivated; the row itself stays in the
                        // table.
                        licenceActiveActuelle.EstActive = false;
                    }

                    // Créer et enregistrer la nouvelle licence
                    var nouvelleLicence = new Licence
                    {
                        CleLicence = cleLicence,
                        IdentifiantClient = identifiantClient,
                        DateDebut = DateTime.Now,
                        DateExpiration = dateFinValidite,
                        EstActive = true,
                        TypeLicence = "Standard",
                        InformationsClient = informationsClient,
                        DernierControle = DateTime.Now,
                        EmailClient = mail,
                        OptionsCsv = optionsCsv
                    };

                    _context.Licences.Add(nouvelleLicence);
                    // This single SaveChanges persists both the deactivation and the new row.
                    _context.SaveChanges();

                    // Sauvegarder l'identifiant client
                    File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "client.id"), identifiantClient);
                    // Reached only after the save and the client.id write in the application base
                    // folder both succeed; if the write throws, the catch returns false although
                    // the new licence is already saved.
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool HasOption(string option)
        {
            try
            {
                // Reads the row returned by GetLicenceActive, which is not ordered by expiration.
                var licence = GetLicenceActive();
                var optionsCsv = licence?.OptionsCsv;

                if (licence == null)                
                    return false;

                // Options are split on commas or semicolons, trimmed and compared
                // case-insensitively, so "Export; sms" matches "SMS"; a null OptionsCsv makes
                // Split throw, and the catch returns false.
                return optionsCsv
                    .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(o => o.Trim())
                    .Any(o => o.Equals(option, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Licence GetLicenceActive()
        {
            try
            {
                if (_context == null)
                    return null;

                // Returns the first row flagged active, without the expiration ordering the other
                // lookups use.
                return _context.Licences.FirstOrDefault(l => l.EstActive);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
