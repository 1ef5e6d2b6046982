using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PatientManager.Security
{
    /// <summary>
    /// Fournit la clé de chiffrement de la base, dérivée de l'identifiant client que
    /// LicenceService.EnregistrerLicence écrit dans client.id à côté de l'exécutable.
    /// </summary>
    public static class DatabaseKeyProvider
    {
        /// <summary>
        /// Null when client.id is missing or blank; the database is then opened without a key.
        /// Otherwise the SHA-256 of the trimmed identifier, as hex.
        /// </summary>
        public static string GetDatabaseKey()
        {
            var cheminClientId = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "client.id");
            if (!File.Exists(cheminClientId))
                return null;

            var identifiantClient = File.ReadAllText(cheminClientId).Trim();
            if (string.IsNullOrEmpty(identifiantClient))
                return null;

            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(identifiantClient)));
        }
    }
}
