/*
 * Builds an A4 PDF report of patient statistics for one specialty from a
 * StatistiquesMetierViewModel and writes it to the given path. GenererPdfStatistiquesMetier first
 * calls InitializeiTextSharp, then ties a FileStream to a PdfWriter, picks a font and adds blocks
 * in a fixed order: title and date header, three summary tiles, per-field statistics, menarche
 * ages, medical and surgical history, and a footer. Optional sections are skipped when their
 * view-model data is null or empty. Failures are rethrown wrapped in a French message, and the
 * stream is disposed in every case.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using PatientManager.ViewModels;
using System;
using System.Linq;
using PdfDocument = iTextSharp.text.Document;

namespace PatientManager.Services
{
    /// <summary>
    /// Holds no fields, so each call builds its own document and stream and calls share no state.
    /// </summary>
    public class PdfGenerationService
    {
        /// <summary>
        /// viewModel and its StatistiquesChamps must be non-null, because Count and Any are read on
        /// them without checks; FileMode.Create replaces any existing file at filePath.
        /// </summary>
        public void GenererPdfStatistiquesMetier(StatistiquesMetierViewModel viewModel, string filePath)
        {
            // Runs before the try block, so an exception other than those caught inside
            // InitializeiTextSharp reaches the caller unwrapped.
            InitializeiTextSharp();

            // Held here so the file is released even when an error stops the report before
            // document.Close().
            System.IO.FileStream flux = null;
            try
            {
                // Sets margins of 50 points on each side of the A4 page.
                PdfDocument document = new PdfDocument(PageSize.A4, 50, 50, 50, 50);
                // The assignment inside the argument stores the stream in flux before GetInstance
                // runs, so the finally block can dispose it even if GetInstance throws.
                PdfWriter.GetInstance(document, flux = new System.IO.FileStream(filePath, System.IO.FileMode.Create));
                document.Open();

                // Configuration des polices pour supporter les accents
                string fontPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fonts", "arial.ttf");
                // Uses Fonts/arial.ttf under the application base directory when it exists,
                // otherwise the built-in Helvetica; CP1252 covers the Western European accented
                // letters used in the labels.
                BaseFont baseFont = System.IO.File.Exists(fontPath)
                    ? BaseFont.CreateFont(fontPath, BaseFont.CP1252, BaseFont.EMBEDDED)
                    : BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.EMBEDDED);

                // Polices principales
                Font titleFont = new Font(baseFont, 18, Font.BOLD, BaseColor.DarkGray);
                Font headerFont = new Font(baseFont, 14, Font.BOLD, BaseColor.White);
                Font sectionFont = new Font(baseFont, 12, Font.BOLD, BaseColor.DarkGray);
                Font normalFont = new Font(baseFont, 10, Font.NORMAL, BaseColor.Black);
                Font boldFont = new Font(baseFont, 10, Font.BOLD, BaseColor.Black);
                Font smallFont = new Font(baseFont, 8, Font.NORMAL, BaseColor.Gray);

                // En-tête
                PdfPTable headerTable = new PdfPTable(2);
                headerTable.WidthPercentage = 100;
                // Relative widths give the title 70 percent of the row and the date 30 percent.
                headerTable.SetWidths(new float[] { 70f, 30f });

                PdfPCell titleCell = new PdfPCell(new Phrase($"📊 STATISTIQUES MÉTIER - {viewModel.NomSpecialite}", titleFont));
                titleCell.Border = 0;
                titleCell.HorizontalAlignment = Element.ALIGN_LEFT;
                titleCell.VerticalAlignment = Element.ALIGN_MIDDLE;
                headerTable.AddCell(titleCell);

                // Prints the local time as day/month/year followed by a 24-hour time.
                PdfPCell dateCell = new PdfPCell(new Phrase($"Généré le : {DateTime.Now:dd/MM/yyyy à HH:mm}", smallFont));
                dateCell.Border = 0;
                dateCell.HorizontalAlignment = Element.ALIGN_RIGHT;
                dateCell.VerticalAlignment = Element.ALIGN_MIDDLE;
                headerTable.AddCell(dateCell);

                document.Add(headerTable);
                document.Add(new Paragraph("\n"));

                // Résumé
                PdfPTable resumeTable = new PdfPTable(3);
                resumeTable.WidthPercentage = 100;
                // Equal weights split the row into three columns of the same width.
                resumeTable.SetWidths(new float[] { 1f, 1f, 1f });

                // Total patients
                PdfPCell totalCell = new PdfPCell(new Phrase($"{viewModel.TotalPatients}\nPatients avec données", boldFont));
                totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
                totalCell.VerticalAlignment = Element.ALIGN_MIDDLE;
                totalCell.BackgroundColor = new BaseColor(33, 150, 243);
                totalCell.Padding = 15;
                totalCell.FixedHeight = 80;
                resumeTable.AddCell(totalCell);

                // Champs analysés
                PdfPCell champsCell = new PdfPCell(new Phrase($"{viewModel.StatistiquesChamps.Count}\nChamps analysés", boldFont));
                champsCell.HorizontalAlignment = Element.ALIGN_CENTER;
                champsCell.VerticalAlignment = Element.ALIGN_MIDDLE;
                champsCell.BackgroundColor = new BaseColor(76, 175, 80);
                champsCell.Padding = 15;
                champsCell.FixedHeight = 80;
                resumeTable.AddCell(champsCell);

                // Spécialité
                PdfPCell specialiteCell = new PdfPCell(new Phrase($"🏥\n{viewModel.NomSpecialite}", boldFont));
                specialiteCell.HorizontalAlignment = Element.ALIGN_CENTER;
                specialiteCell.VerticalAlignment = Element.ALIGN_MIDDLE;
                specialiteCell.BackgroundColor = new BaseColor(255, 152, 0);
                specialiteCell.Padding = 15;
                specialiteCell.FixedHeight = 80;
                resumeTable.AddCell(specialiteCell);

                document.Add(resumeTable);
                document.Add(new Paragraph("\n\n"));

                // Statistiques par champ
                if (viewModel.StatistiquesChamps.Any())
                {
                    document.Add(new Paragraph("📈 STATISTIQUES PAR CHAMP", sectionFont));
                    document.Add(new Paragraph("\n"));

                    foreach (var statChamp in viewModel.StatistiquesChamps)
                    {
                        // Titre du champ
                        PdfPCell fieldTitleCell = new PdfPCell(new Phrase($"{statChamp.Libelle} ({statChamp.NombreValeurs} valeurs)", boldFont));
                        fieldTitleCell.BackgroundColor = new BaseColor(240, 240, 240);
                        fieldTitleCell.Padding = 8;

                        PdfPTable fieldTable = new PdfPTable(1);
                        fieldTable.WidthPercentage = 100;
                        fieldTable.AddCell(fieldTitleCell);

                        // Statistiques numériques
                        if (statChamp.Moyenne.HasValue)
                        {
                            PdfPCell statsCell = new PdfPCell(new Phrase($"Moyenne: {statChamp.Moyenne:F1} | Min: {statChamp.Min:F1} | Max: {statChamp.Max:F1}", normalFont));
                            statsCell.Padding = 5;
                            fieldTable.AddCell(statsCell);
                        }

                        // Distribution
                        if (statChamp.Distribution != null && statChamp.Distribution.Any())
                        {
                            PdfPCell distTitleCell = new PdfPCell(new Phrase("Distribution:", boldFont));
                            distTitleCell.Padding = 5;
                            fieldTable.AddCell(distTitleCell);

                            // Keeps the first five entries in the list's existing order; with
                            // eight values only five bullets appear, so the shown percentages need
                            // not add up to 100. Pourcentage is printed with no format.
                            foreach (var valeur in statChamp.Distribution.Take(5)) // Limiter à 5 valeurs
                            {
                                PdfPCell valeurCell = new PdfPCell(new Phrase($"• {valeur.Valeur}: {valeur.Nombre} ({valeur.Pourcentage}%)", normalFont));
                                valeurCell.Padding = 2;
                                valeurCell.PaddingLeft = 15;
                                fieldTable.AddCell(valeurCell);
                            }
                        }

                        document.Add(fieldTable);
                        document.Add(new Paragraph("\n"));
                    }
                }

                // Âge des premières règles
                if (viewModel.StatsAgePremiersRegles != null)
                {
                    document.Add(new Paragraph("📊 ÂGE DES PREMIÈRES RÈGLES (MÉNARCHE)", sectionFont));
                    document.Add(new Paragraph("\n"));

                    // Four columns: one header row from the headers array, then one row of values
                    // in the same order.
                    PdfPTable agePrTable = new PdfPTable(4);
                    agePrTable.WidthPercentage = 100;
                    agePrTable.SetWidths(new float[] { 1f, 1f, 1f, 1f });

                    // En-têtes
                    string[] headers = { "Patientes", "Moyenne", "Minimum", "Maximum" };
                    foreach (var header in headers)
                    {
                        PdfPCell headerCell = new PdfPCell(new Phrase(header, boldFont));
                        headerCell.HorizontalAlignment = Element.ALIGN_CENTER;
                        headerCell.BackgroundColor = new BaseColor(220, 235, 247);
                        agePrTable.AddCell(headerCell);
                    }

                    // Valeurs
                    agePrTable.AddCell(new PdfPCell(new Phrase($"{viewModel.StatsAgePremiersRegles.NombreValeurs} patientes", normalFont)) { HorizontalAlignment = Element.ALIGN_CENTER });
                    agePrTable.AddCell(new PdfPCell(new Phrase($"{viewModel.StatsAgePremiersRegles.Moyenne:F1} ans", normalFont)) { HorizontalAlignment = Element.ALIGN_CENTER });
                    agePrTable.AddCell(new PdfPCell(new Phrase($"{viewModel.StatsAgePremiersRegles.Min} ans", normalFont)) { HorizontalAlignment = Element.ALIGN_CENTER });
                    agePrTable.AddCell(new PdfPCell(new Phrase($"{viewModel.StatsAgePremiersRegles.Max} ans", normalFont)) { HorizontalAlignment = Element.ALIGN_CENTER });

                    document.Add(agePrTable);
                    document.Add(new Paragraph("\n"));
                }

                // Antécédents
                if (viewModel.AntecedentsMedicaux != null && viewModel.AntecedentsChirurgicaux != null)
                {
                    document.Add(new Paragraph("📋 ANTÉCÉDENTS DES PATIENTS", sectionFont));
                    document.Add(new Paragraph("\n"));

                    PdfPTable antTable = new PdfPTable(2);
                    antTable.WidthPercentage = 100;
                    antTable.SetWidths(new float[] { 1f, 1f });

                    // Antécédents médicaux
                    PdfPCell medicalCell = new PdfPCell();
                    medicalCell.AddElement(new Paragraph("ANTÉCÉDENTS MÉDICAUX", boldFont));
                    medicalCell.AddElement(new Paragraph(viewModel.AntecedentsMedicaux.SousTitre, normalFont));
                    medicalCell.BackgroundColor = new BaseColor(232, 245, 233);
                    medicalCell.Padding = 10;
                    antTable.AddCell(medicalCell);

                    // Antécédents chirurgicaux
                    PdfPCell surgicalCell = new PdfPCell();
                    surgicalCell.AddElement(new Paragraph("ANTÉCÉDENTS CHIRURGICAUX", boldFont));
                    surgicalCell.AddElement(new Paragraph(viewModel.AntecedentsChirurgicaux.SousTitre, normalFont));
                    surgicalCell.BackgroundColor = new BaseColor(255, 243, 224);
                    surgicalCell.Padding = 10;
                    antTable.AddCell(surgicalCell);

                    document.Add(antTable);
                }

                // Footer
                document.Add(new Paragraph("\n\n"));
                // TotalPatients is repeated here so the footer states the base of the figures.
                Paragraph footer = new Paragraph(
                    $"Statistiques calculées sur {viewModel.TotalPatients} patients | " +
                    $"Généré automatiquement par PatientManager", smallFont);
                footer.Alignment = Element.ALIGN_CENTER;
                document.Add(footer);

                // Close writes out the finished PDF and must run before the stream is disposed; if
                // an earlier step throws, Close is skipped and an incomplete file may stay on
                // disk.
                document.Close();
            }
            catch (Exception ex)
            {
                // Wraps any failure in the try block, keeping the original exception as
                // InnerException and its message after the French prefix.
                throw new Exception($"Erreur lors de la génération du PDF : {ex.Message}", ex);
            }
            finally
            {
                // flux is null if the failure happened before the FileStream was created;
                // disposing again after Close has closed it is harmless for a FileStream.
                flux?.Dispose();
            }
        }

        /// <summary>
        /// Writes the library version string to the console and creates a Helvetica font whose
        /// result is discarded; the caller gets nothing back from this method.
        /// </summary>
        private void InitializeiTextSharp()
        {
            try
            {
                // Only a NullReferenceException from reading or printing the version is caught
                // here; any other exception leaves the method.
                string iTextSharpVersion = PdfDocument.Version;
                Console.WriteLine($"iTextSharp version: {iTextSharpVersion}");
            }
            catch (NullReferenceException)
            {
            }

            // Any failure while creating the font is swallowed, so the report continues and picks
            // its own font later.
            try
            {
                // Initialisation du système de fonts avec support des accents
                BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.EMBEDDED);
            }
            catch
            {
                // En cas d'erreur d'initialisation, continuer avec les valeurs par défaut
            }
        }
    }
}
