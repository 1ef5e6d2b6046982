using System;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using PatientManager.Models;

namespace PatientManager.Services
{
    /// <summary>
    /// Met une base créée par une version antérieure au niveau du modèle actuel : tables, colonnes,
    /// index et lignes de départ manquants sont ajoutés. Sur une base déjà à jour, rien ne change.
    /// </summary>
    public class DatabaseMigration
    {
        private readonly PatientManagerContext _context;

        public DatabaseMigration(PatientManagerContext context)
        {
            _context = context;
        }

        public void ExecuterMigrations()
        {
            // Le script de création du modèle, rendu idempotent. Les tables passent d'abord, puis
            // les colonnes manquantes, car les index et les lignes de départ peuvent en dépendre.
            // Chaque instruction finit sa ligne par ';', ce que ne fait aucune valeur de départ
            // comme "Aucune;Pilule".
            var instructions = Regex.Split(_context.Database.GenerateCreateScript(), @";\r?\n")
                .Select(i => i.Trim())
                .Where(i => i.Length > 0)
                .Select(i => i.Replace("CREATE TABLE ", "CREATE TABLE IF NOT EXISTS ")
                              .Replace("CREATE INDEX ", "CREATE INDEX IF NOT EXISTS ")
                              .Replace("INSERT INTO ", "INSERT OR IGNORE INTO "))
                .ToList();

            foreach (var instruction in instructions.Where(i => i.StartsWith("CREATE TABLE")))
            {
                _context.Database.ExecuteSqlRaw(instruction);
            }

            AjouterColonnesManquantes();

            foreach (var instruction in instructions.Where(i => !i.StartsWith("CREATE TABLE")))
            {
                _context.Database.ExecuteSqlRaw(instruction);
            }
        }

        private void AjouterColonnesManquantes()
        {
            foreach (var entite in _context.Model.GetEntityTypes())
            {
                var table = entite.GetTableName();
                var colonnes = _context.Database
                    .SqlQuery<string>($"SELECT name AS Value FROM pragma_table_info({table})")
                    .ToList();

                foreach (var propriete in entite.GetProperties())
                {
                    var colonne = propriete.GetColumnName();
                    if (colonnes.Contains(colonne, StringComparer.OrdinalIgnoreCase))
                        continue;

                    // SQLite n'ajoute une colonne NOT NULL qu'avec une valeur par défaut : celle du
                    // type CLR (0, chaîne vide, date minimale), écrite par le mapping de la colonne.
                    var definition = $"\"{colonne}\" {propriete.GetColumnType()}";
                    if (!propriete.IsNullable)
                    {
                        var valeurParDefaut = propriete.ClrType == typeof(string) ? "" : Activator.CreateInstance(propriete.ClrType);
                        definition += " NOT NULL DEFAULT " + propriete.GetRelationalTypeMapping().GenerateSqlLiteral(valeurParDefaut);
                    }

                    var alter = $"ALTER TABLE \"{table}\" ADD COLUMN {definition}";
                    _context.Database.ExecuteSqlRaw(alter);
                }
            }
        }
    }
}
