/*
 * Builds WPF FlowDocuments for a consultation report or a prescription from Patient and
 * Consultation data, then prints them through a PrintDialog. Each public print method checks its
 * inputs, builds the document, and asks for A4 or A5 through a Yes/No/Cancel message box. It then
 * shows the print dialog, and only after that sizes the page and sends the document to the
 * printer. Cancelling either prompt ends the call silently. Exceptions raised while building or
 * printing are caught and shown in a message box instead of propagating.
 */
using System;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using PatientManager.Models;

namespace PatientManager.Services
{
    public class PrintingService
    {
        /// <summary>
        /// Paper choice returned by DemanderFormatPapier; AppliquerFormatPapier treats any value
        /// other than A5 as A4.
        /// </summary>
        public enum FormatPapier
        {
            A4 = 0,
            A5 = 1
        }

        /// <summary>
        /// Prints the consultation report; a null patient or consultation shows a warning and
        /// returns before any dialog appears.
        /// </summary>
        public void ImprimerCompteRendu(Patient patient, Consultation consultation)
        {
            if (patient == null || consultation == null)
            {
                MessageBox.Show("Impossible d'imprimer : données manquantes.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // The document is built before the format prompt, so an exception while building
                // reaches the catch below before the user is asked anything.
                var document = CreerCompteRendu(patient, consultation);

                var format = DemanderFormatPapier();
                // Null means the user cancelled the format prompt, so nothing is printed and no
                // message is shown.
                if (!format.HasValue)
                    return;

                var printDialog = new PrintDialog();
                // ShowDialog returns a nullable bool; only an explicit true prints, and false or
                // null skips printing without a message.
                if (printDialog.ShowDialog() == true)
                {
                    // The page size is applied after the user confirms, on this dialog's own
                    // PrintTicket, so it goes with the printer selection just made.
                    AppliquerFormatPapier(printDialog, document, format.Value);
                    // The FlowDocument is printed through its paginator, which breaks the content
                    // into pages using the PageWidth and PageHeight just set.
                    IDocumentPaginatorSource paginatorSource = document;
                    // The job name uses the consultation's own date, whereas ImprimerOrdonnance
                    // uses today's date.
                    printDialog.PrintDocument(paginatorSource.DocumentPaginator,
                        $"Compte-rendu - {patient.Nom} {patient.Prenom} - {consultation.DateConsultation:dd/MM/yyyy}");
                    MessageBox.Show("Compte-rendu imprimé avec succès.", "Impression", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors de l'impression : " + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Maps the three buttons to a format: Yes gives A4 and No gives A5. Cancel or any other
        /// result gives null, which callers treat as abandoning the print.
        /// </summary>
        private FormatPapier? DemanderFormatPapier()
        {
            var result = MessageBox.Show(
                "Voulez-vous imprimer au format A4 ?\n\nCliquez 'Non' pour le format A5, 'Annuler' pour annuler l'impression.",
                "Choix du format de papier",
                MessageBoxButton.YesNoCancel,
                MessageBoxImage.Question);

            switch (result)
            {
                case MessageBoxResult.Yes:
                    return FormatPapier.A4;
                case MessageBoxResult.No:
                    return FormatPapier.A5;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Sets the paper size in two places: the print ticket tells the printer which sheet to
        /// use, and the document's PageWidth and PageHeight tell the paginator where to break
        /// pages.
        /// </summary>
        private void AppliquerFormatPapier(PrintDialog printDialog, FlowDocument document, FormatPapier format)
        {
            double largeurMm, hauteurMm;
            PageMediaSizeName mediaSizeName;

            if (format == FormatPapier.A5)
            {
                largeurMm = 148;
                hauteurMm = 210;
                mediaSizeName = PageMediaSizeName.ISOA5;
            }
            else
            {
                largeurMm = 210;
                hauteurMm = 297;
                mediaSizeName = PageMediaSizeName.ISOA4;
            }

            // Conversion mm -> pixels (96 DPI)
            double largeurPx = largeurMm / 25.4 * 96;
            // WPF units are 1/96 inch, so millimetres are divided by 25.4 and multiplied by 96. A4
            // gives 210 mm → about 793.7 and 297 mm → about 1122.5; A5 gives 148 mm → about 559.4
            // and 210 mm → about 793.7.
            double hauteurPx = hauteurMm / 25.4 * 96;

            // The PageMediaSize is built from the ISO name alone, with no explicit width or
            // height.
            printDialog.PrintTicket.PageMediaSize = new PageMediaSize(mediaSizeName);
            document.PageWidth = largeurPx;
            document.PageHeight = hauteurPx;
        }

        /// <summary>
        /// Prints a prescription. Besides the null check, it refuses a consultation whose
        /// Traitement is empty or whitespace and tells the user, instead of printing a prescription
        /// with no treatment.
        /// </summary>
        public void ImprimerOrdonnance(Patient patient, Consultation consultation)
        {
            if (patient == null || consultation == null)
            {
                MessageBox.Show("Impossible d'imprimer : données manquantes.", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrWhiteSpace(consultation.Traitement))
            {
                MessageBox.Show("Aucun traitement prescrit pour cette consultation.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                // Same order as the report: build, ask the format, show the print dialog, then
                // size and print.
                var document = CreerOrdonnance(patient, consultation);

                var format = DemanderFormatPapier();
                if (!format.HasValue)
                    return;

                var printDialog = new PrintDialog();
                if (printDialog.ShowDialog() == true)
                {
                    AppliquerFormatPapier(printDialog, document, format.Value);
                    IDocumentPaginatorSource paginatorSource = document;
                    // The prescription job is named with the current date, which matches the date
                    // printed inside the document.
                    printDialog.PrintDocument(paginatorSource.DocumentPaginator,
                        $"Ordonnance - {patient.Nom} {patient.Prenom} - {DateTime.Now:dd/MM/yyyy}");
                    MessageBox.Show("Ordonnance imprimée avec succès.", "Impression", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur lors de l'impression : " + ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Lays out the report top to bottom: practice header, separator, title, patient identity,
        /// consultation date, the six clinical sections, and finally a right-aligned signature
        /// dated today.
        /// </summary>
        private FlowDocument CreerCompteRendu(Patient patient, Consultation consultation)
        {
            // An infinite ColumnWidth keeps the FlowDocument in a single column, since WPF
            // otherwise can split a wide page into several columns. A PagePadding of 50 units is
            // about 13 mm on each side.
            var document = new FlowDocument
            {
                PagePadding = new Thickness(50),
                ColumnWidth = double.PositiveInfinity,
                FontFamily = new FontFamily("Calibri"),
                FontSize = 12
            };

            // En-tête du cabinet
            var entete = new Paragraph
            {
                TextAlignment = TextAlignment.Center,
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 20)
            };
            // Each Run ends with a newline so the header lines stack inside one centred paragraph;
            // the later runs override the paragraph's bold 16-point defaults.
            entete.Inlines.Add(new Run("CABINET MÉDICAL\n"));
            entete.Inlines.Add(new Run("Dr. [Nom du médecin]\n") { FontSize = 14 });
            entete.Inlines.Add(new Run("[Adresse du cabinet]\n") { FontSize = 12, FontWeight = FontWeights.Normal });
            entete.Inlines.Add(new Run("Tél: [Numéro de téléphone]") { FontSize = 12, FontWeight = FontWeights.Normal });
            document.Blocks.Add(entete);

            // A Separator control wrapped in a BlockUIContainer serves as a horizontal rule
            // between blocks.
            document.Blocks.Add(new BlockUIContainer(new Separator()));

            // Titre
            var titre = new Paragraph
            {
                TextAlignment = TextAlignment.Center,
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 20, 0, 20)
            };
            titre.Inlines.Add(new Run("COMPTE-RENDU DE CONSULTATION"));
            document.Blocks.Add(titre);

            // Informations patient
            var infosPatient = new Paragraph { Margin = new Thickness(0, 10, 0, 10) };
            infosPatient.Inlines.Add(new Run("PATIENT : ") { FontWeight = FontWeights.Bold });
            // Inlines.Add with a string wraps it in a plain Run, so only the label runs are bold.
            infosPatient.Inlines.Add(patient.Nom + " " + patient.Prenom + "\n");
            infosPatient.Inlines.Add(new Run("Date de naissance : ") { FontWeight = FontWeights.Bold });
            // Prints the birth date as dd/MM/yyyy followed by the Age value from the Patient model
            // in parentheses.
            infosPatient.Inlines.Add($"{patient.DateNaissance:dd/MM/yyyy} ({patient.Age} ans)\n");
            // The social security line is added only when the number is non-blank.
            if (!string.IsNullOrWhiteSpace(patient.NumeroSecuriteSociale))
            {
                infosPatient.Inlines.Add(new Run("N° Sécurité Sociale : ") { FontWeight = FontWeights.Bold });
                infosPatient.Inlines.Add(patient.NumeroSecuriteSociale + "\n");
            }
            document.Blocks.Add(infosPatient);

            // Date de consultation
            var dateConsultation = new Paragraph { Margin = new Thickness(0, 10, 0, 10) };
            dateConsultation.Inlines.Add(new Run("DATE DE CONSULTATION : ") { FontWeight = FontWeights.Bold });
            dateConsultation.Inlines.Add($"{consultation.DateConsultation:dd/MM/yyyy}");
            document.Blocks.Add(dateConsultation);

            // AjouterSection skips blank consultation fields, so an empty field leaves no heading
            // without content.
            AjouterSection(document, "MOTIF DE CONSULTATION :\n", consultation.Motif);
            AjouterSection(document, "SYMPTÔMES :\n", consultation.Symptomes);
            AjouterSection(document, "DIAGNOSTIC :\n", consultation.Diagnostic);
            AjouterSection(document, "TRAITEMENT PRESCRIT :\n", consultation.Traitement);
            AjouterSection(document, "EXAMENS PRESCRITS :\n", consultation.ExamensPrescrits);
            AjouterSection(document, "NOTES COMPLÉMENTAIRES :\n", consultation.Notes);

            // Signature
            var signature = new Paragraph
            {
                TextAlignment = TextAlignment.Right,
                Margin = new Thickness(0, 40, 0, 0)
            };
            // The signature carries today's date, not the consultation date shown above.
            signature.Inlines.Add(new Run($"Fait à [Ville], le {DateTime.Now:dd/MM/yyyy}\n"));
            signature.Inlines.Add(new Run("Dr. [Nom du médecin]"));
            document.Blocks.Add(signature);

            return document;
        }

        /// <summary>
        /// Adds a bold heading and its content in a single paragraph. Each heading passed in ends
        /// with a newline, so the content starts on the next line. Nothing is added when contenu is
        /// null, empty or whitespace.
        /// </summary>
        private static void AjouterSection(FlowDocument document, string titre, string contenu)
        {
            if (string.IsNullOrWhiteSpace(contenu))
                return;

            var section = new Paragraph { Margin = new Thickness(0, 10, 0, 5) };
            section.Inlines.Add(new Run(titre) { FontWeight = FontWeights.Bold });
            section.Inlines.Add(contenu);
            document.Blocks.Add(section);
        }

        /// <summary>
        /// Public builder for the prescription document. When it is called directly with a blank
        /// Traitement, it still adds the PRESCRIPTION heading but no bullet paragraph under it.
        /// </summary>
        public FlowDocument CreerOrdonnance(Patient patient, Consultation consultation)
        {
            var document = new FlowDocument
            {
                PagePadding = new Thickness(50),
                ColumnWidth = double.PositiveInfinity,
                FontFamily = new FontFamily("Calibri"),
                FontSize = 12
            };

            // En-tête du cabinet
            var entete = new Paragraph
            {
                TextAlignment = TextAlignment.Center,
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 20)
            };
            entete.Inlines.Add(new Run("CABINET MÉDICAL\n"));
            entete.Inlines.Add(new Run("Dr. [Nom du médecin]\n") { FontSize = 14 });
            entete.Inlines.Add(new Run("[Spécialité]\n") { FontSize = 12, FontWeight = FontWeights.Normal });
            entete.Inlines.Add(new Run("[Adresse du cabinet]\n") { FontSize = 11, FontWeight = FontWeights.Normal });
            entete.Inlines.Add(new Run("Tél: [Numéro] | Email: [email]") { FontSize = 11, FontWeight = FontWeights.Normal });
            document.Blocks.Add(entete);

            document.Blocks.Add(new BlockUIContainer(new Separator { Margin = new Thickness(0, 10, 0, 10) }));

            // Titre
            var titre = new Paragraph
            {
                TextAlignment = TextAlignment.Center,
                FontSize = 20,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 20, 0, 30)
            };
            titre.Inlines.Add(new Run("ORDONNANCE"));
            document.Blocks.Add(titre);

            // Date
            var date = new Paragraph
            {
                TextAlignment = TextAlignment.Right,
                Margin = new Thickness(0, 0, 0, 20)
            };
            date.Inlines.Add($"Le {DateTime.Now:dd/MM/yyyy}");
            document.Blocks.Add(date);

            // Informations patient
            var infosPatient = new Paragraph { Margin = new Thickness(0, 0, 0, 30) };
            infosPatient.Inlines.Add(new Run("Pour : ") { FontWeight = FontWeights.Bold });
            infosPatient.Inlines.Add(patient.Nom + " " + patient.Prenom + "\n");
            infosPatient.Inlines.Add(new Run("Né(e) le : ") { FontWeight = FontWeights.Bold });
            infosPatient.Inlines.Add($"{patient.DateNaissance:dd/MM/yyyy}\n");
            if (!string.IsNullOrWhiteSpace(patient.NumeroSecuriteSociale))
            {
                infosPatient.Inlines.Add(new Run("N° SS : ") { FontWeight = FontWeights.Bold });
                infosPatient.Inlines.Add(patient.NumeroSecuriteSociale ?? "");
            }
            document.Blocks.Add(infosPatient);

            document.Blocks.Add(new BlockUIContainer(new Separator { Margin = new Thickness(0, 10, 0, 20) }));

            // Prescription
            var titrePrescription = new Paragraph
            {
                FontWeight = FontWeights.Bold,
                FontSize = 14,
                Margin = new Thickness(0, 0, 0, 10)
            };
            titrePrescription.Inlines.Add("PRESCRIPTION :");
            document.Blocks.Add(titrePrescription);

            // The treatment bullets are added only when Traitement has non-blank text.
            if (!string.IsNullOrWhiteSpace(consultation.Traitement))
            {
                var traitement = new Paragraph
                {
                    Margin = new Thickness(20, 0, 0, 20),
                    LineHeight = 25
                };
                // Each non-blank line of the treatment text becomes one bullet. Trim also strips a
                // trailing carriage return, so text with Windows line endings such as "A\r\nB"
                // yields "• A" and "• B".
                foreach (var ligne in consultation.Traitement.Split('\n'))
                {
                    if (!string.IsNullOrWhiteSpace(ligne))
                        traitement.Inlines.Add("• " + ligne.Trim() + "\n");
                }
                document.Blocks.Add(traitement);
            }

            // Examens complémentaires
            if (!string.IsNullOrWhiteSpace(consultation.ExamensPrescrits))
            {
                // The exams heading and its bullets appear only when ExamensPrescrits has
                // non-blank text.
                var titreExamens = new Paragraph
                {
                    FontWeight = FontWeights.Bold,
                    FontSize = 14,
                    Margin = new Thickness(0, 20, 0, 10)
                };
                titreExamens.Inlines.Add("EXAMENS COMPLÉMENTAIRES :");
                document.Blocks.Add(titreExamens);

                var examens = new Paragraph
                {
                    Margin = new Thickness(20, 0, 0, 20),
                    LineHeight = 25
                };
                // Same bullet rule as the treatment list: split on newline, drop blank lines, and
                // trim each line.
                foreach (var ligne in consultation.ExamensPrescrits.Split('\n'))
                {
                    if (!string.IsNullOrWhiteSpace(ligne))
                        examens.Inlines.Add("• " + ligne.Trim() + "\n");
                }
                document.Blocks.Add(examens);
            }

            // Signature
            var signature = new Paragraph
            {
                TextAlignment = TextAlignment.Right,
                Margin = new Thickness(0, 60, 0, 0)
            };
            // The three newlines leave blank space above the name for a handwritten signature and
            // stamp.
            signature.Inlines.Add(new Run("Signature et cachet :\n\n\n"));
            signature.Inlines.Add(new Run("Dr. [Nom du médecin]"));
            document.Blocks.Add(signature);

            return document;
        }
    }
}
