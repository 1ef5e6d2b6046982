using System.Collections.Generic;

namespace PatientManager.Updates
{
    internal class OnlineSchemaModels
    {
    }

    // Représente le schéma *en ligne* complet
    public class OnlineSchema
    {
        public int LatestVersion { get; set; }               // ex : 3
        public List<SchemaMigration> Migrations { get; set; } = new List<SchemaMigration>();
    }

    // Une étape de migration
    public class SchemaMigration
    {
        public int Version { get; set; }                     // ex : 3
        public string Name { get; set; } = "";
        public List<string> Sql { get; set; } = new List<string>();   // Les requêtes ALTER / CREATE…
    }

    // Représente ce que retourne PRAGMA table_info (nom, type, etc.)
    public class TableInfoRow
    {
        public int cid { get; set; }        // L'index de la colonne
        public string name { get; set; } = "";  // Le nom de la colonne
        public string type { get; set; } = "";  // Le type SQL (INTEGER, TEXT, etc.)
        public int notnull { get; set; }    // 1 si NOT NULL
        public string dflt_value { get; set; }  // La valeur par défaut (peut être null)
        /// <summary>
        /// 0 outside the primary key. Otherwise it is the column's 1-based position in the key, so
        /// composite keys give values above 1.
        /// </summary>
        public int pk { get; set; }         // 1 si la colonne est primaire
    }
}
