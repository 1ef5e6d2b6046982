/*
 * Brings the local SQLite database up to the schema version published as JSON at a URL.
 * TryUpdateAsync makes sure a single-row SchemaVersion table exists, reads the stored version,
 * then downloads and parses the remote description, returning quietly if either step throws. Each
 * migration newer than the local version is applied in ascending order, in its own transaction,
 * and the stored version is raised after each one. A migration line is either plain SQL or a
 * comment-style directive that adds a missing column or inserts or updates a specialty field
 * through the EF context.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PatientManager.Models;
using PatientManager.Updates;

namespace PatientManager.Services
{
    public class OnlineSchemaUpdater
    {
        private readonly PatientManagerContext _db;
        /// <summary>
        /// A request slower than five seconds throws, and the catch in TryUpdateAsync turns that
        /// into a silent return.
        /// </summary>
        private readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        public OnlineSchemaUpdater(PatientManagerContext db)
        {
            _db = db;
        }

        public async Task TryUpdateAsync(string url)
        {
            // The table and its row must exist before the version read below, or the SELECT would
            // fail.
            await EnsureSchemaVersionTableAsync();
            int localVersion = await GetLocalVersionAsync();

            OnlineSchema remote;
            try
            {
                string json = await _http.GetStringAsync(url);
                // Property names match regardless of case, and a JSON null body yields a default
                // OnlineSchema instead of null; parse errors land in the same catch as network
                // errors.
                remote = JsonSerializer.Deserialize<OnlineSchema>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                         ?? new OnlineSchema();
            }
            catch
            {
                // pas de réseau ou URL non joignable => on continue en local
                return;
            }

            // Only LatestVersion gates the update, e.g. local 3 and LatestVersion 3 does nothing;
            // if LatestVersion is 5 but migrations stop at 4, the stored version ends at 4.
            if (remote.LatestVersion <= localVersion) return;

            // Example: local 2 with remote versions 1, 4, 3 applies 3 then 4.
            var migs = remote.Migrations.Where(m => m.Version > localVersion).OrderBy(m => m.Version).ToList();
            foreach (var mig in migs)
            {
                await ApplyMigrationAsync(mig);
                // This runs after the migration has committed, so if a later migration throws,
                // earlier ones stay recorded and the exception leaves TryUpdateAsync, unlike
                // network errors.
                await SetLocalVersionAsync(mig.Version);
            }
        }

        private async Task EnsureSchemaVersionTableAsync()
        {
            // CHECK (Id = 1) limits the table to one row, and INSERT OR IGNORE seeds version 0
            // only when that row is absent.
            await _db.Database.ExecuteSqlRawAsync(
                @"CREATE TABLE IF NOT EXISTS SchemaVersion (
                    Id INTEGER PRIMARY KEY CHECK (Id = 1),
                    Version INTEGER NOT NULL
                );");
            await _db.Database.ExecuteSqlRawAsync(
                @"INSERT OR IGNORE INTO SchemaVersion (Id, Version) VALUES (1, 0);");
        }

        private async Task<int> GetLocalVersionAsync()
        {
            await using var conn = _db.Database.GetDbConnection();
            if (conn.State != ConnectionState.Open)
                await conn.OpenAsync();
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT Version FROM SchemaVersion WHERE Id = 1";
            var v = await cmd.ExecuteScalarAsync();
            // Convert.ToInt32 accepts whatever boxed integer type the provider returns for the
            // column.
            return Convert.ToInt32(v);
        }

        private async Task SetLocalVersionAsync(int version)
        {
            // {0} is sent as a command parameter, not spliced into the SQL text.
            await _db.Database.ExecuteSqlRawAsync("UPDATE SchemaVersion SET Version = {0} WHERE Id = 1;", version);
        }

        private async Task ApplyMigrationAsync(SchemaMigration mig)
        {
            // If any statement throws, tx is disposed without commit and the migration's work is
            // rolled back.
            await using var tx = await _db.Database.BeginTransactionAsync();

            foreach (var raw in mig.Sql)
            {
                // Null entries become empty and are skipped with blank ones.
                var stmt = (raw ?? "").Trim();
                if (string.IsNullOrWhiteSpace(stmt)) continue;

                // Directives spéciales
                if (stmt.StartsWith("--", StringComparison.OrdinalIgnoreCase))
                {
                    // Exemples:
                    // --ADD_COLUMN Users Commentaire TEXT
                    // --UPSERT_FIELD|Ophtalmo|RapportOCT|Rapport OCT|TEXT|3|false||Aide
                    if (stmt.StartsWith("--ADD_COLUMN", StringComparison.OrdinalIgnoreCase))
                    {
                        // The count of 4 keeps the rest of the line as the type, e.g.
                        // "--ADD_COLUMN Users Note TEXT NOT NULL DEFAULT 0" gives type "TEXT NOT
                        // NULL DEFAULT 0"; fewer than four tokens throws and rolls back.
                        var parts = stmt.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
                        // [--ADD_COLUMN, Table, Nom, TYPE]
                        var table = parts[1]; var col = parts[2]; var type = parts[3];
                        // SQLite rejects adding a column that already exists, so this check lets
                        // the directive be rerun.
                        if (!await ColumnExistsAsync(table, col))
                        {
                            await _db.Database.ExecuteSqlRawAsync($"ALTER TABLE {table} ADD COLUMN {col} {type};");
                        }
                    }
                    else if (stmt.StartsWith("--UPSERT_FIELD|", StringComparison.OrdinalIgnoreCase))
                    {
                        await UpsertFieldAsync(stmt);
                    }
                    // Any other line starting with "--" is treated as a comment and skipped.
                    continue;
                }

                // SQL “classique”
                await _db.Database.ExecuteSqlRawAsync(stmt);
            }

            // Flushes entities tracked by UpsertFieldAsync into the same transaction before
            // committing.
            await _db.SaveChangesAsync();
            await tx.CommitAsync();
        }

        private async Task UpsertFieldAsync(string directive)
        {
            // format: --UPSERT_FIELD|SPECIALITE|CODE|LIBELLE|TYPE|ORDRE|OBLIG|VALEURS|AIDE
            var parts = directive.Split('|');
            // SPECIALITE through OBLIG are required; VALEURS and AIDE are optional.
            if (parts.Length < 7) return;

            string specialiteCode = parts[1]?.Trim(); // ex: Ophtalmo
            string champCode = parts[2]?.Trim();
            string libelle = parts[3]?.Trim();
            string typeChamp = parts[4]?.Trim();
            // An unparseable order becomes 0, and OBLIG is true only for text that bool.TryParse
            // reads as true.
            int ordre = int.TryParse(parts[5], out var o) ? o : 0;
            bool obligatoire = bool.TryParse(parts[6], out var b) && b;
            string valeursPoss = parts.Length > 7 ? parts[7]?.Trim() : null;
            string aide = parts.Length > 8 ? parts[8]?.Trim() : null;

            var specialite = await _db.Specialites.FirstOrDefaultAsync(s => s.Code == specialiteCode);
            // An unknown specialty code makes the directive do nothing.
            if (specialite == null) return;

            var champ = await _db.ChampsSpecialite.FirstOrDefaultAsync(c => c.SpecialiteId == specialite.Id && c.Code == champCode);
            if (champ == null)
            {
                champ = new ChampSpecialite { SpecialiteId = specialite.Id, Code = champCode };
                // The new row is only tracked here; ApplyMigrationAsync saves it.
                _db.ChampsSpecialite.Add(champ);
            }

            champ.Libelle = libelle;
            champ.TypeChamp = typeChamp;
            champ.Ordre = ordre;
            champ.Obligatoire = obligatoire;
            // Blank values are stored as null.
            champ.ValeursPossibles = string.IsNullOrWhiteSpace(valeursPoss) ? null : valeursPoss;
            champ.Aide = string.IsNullOrWhiteSpace(aide) ? null : aide;
        }

        /// <summary>
        /// Loads the specialty with its fields, matches the code ignoring case, and saves
        /// immediately instead of relying on the caller.
        /// </summary>
        private async Task UpsertFieldAsync(string specialiteCode, string code, string libelle,
    string typeChamp, int ordre, bool obligatoire, string aide, string valeursPossibles)
        {
            var specialite = await _db.Specialites
                .Include(s => s.Champs)
                .FirstOrDefaultAsync(s => s.Code == specialiteCode);

            if (specialite == null) return;

            code = (code ?? "").Trim();
            var existing = specialite.Champs.FirstOrDefault(c =>
                c.Code != null && c.Code.Equals(code, StringComparison.OrdinalIgnoreCase));

            if (existing == null)
            {
                specialite.Champs.Add(new ChampSpecialite
                {
                    Code = code,
                    Libelle = libelle,
                    TypeChamp = typeChamp,
                    Ordre = ordre,
                    Obligatoire = obligatoire,
                    Aide = aide,
                    ValeursPossibles = valeursPossibles
                });
            }
            else
            {
                existing.Libelle = libelle;
                existing.TypeChamp = typeChamp;
                existing.Ordre = ordre;
                existing.Obligatoire = obligatoire;
                existing.Aide = aide;
                existing.ValeursPossibles = valeursPossibles;
            }

            await _db.SaveChangesAsync();
        }

        private async Task<bool> ColumnExistsAsync(string table, string column)
        {
            var rows = await _db.Database.SqlQueryRaw<TableInfoRow>($"PRAGMA table_info({table});").ToListAsync();
            return rows.Any(r => r.name.Equals(column, StringComparison.OrdinalIgnoreCase));
        }

    }
}
