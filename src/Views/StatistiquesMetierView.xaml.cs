/*
 * Window for one speciality's statistics. The constructor builds the view model from the context
 * and the speciality code and binds it. The export button passes that same view model, with a path
 * the user picks, to the PDF service.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using PatientManager.Models;
using PatientManager.Services;
using PatientManager.ViewModels;

namespace PatientManager.Views
{
    /// <summary>
    /// Statistiques d'une spécialité, exportables en PDF.
    /// </summary>
    public partial class StatistiquesMetierView : Window
    {
        private readonly StatistiquesMetierViewModel _viewModel;

        public StatistiquesMetierView(PatientManagerContext context, string specialiteCode)
        {
            InitializeComponent();
            _viewModel = new StatistiquesMetierViewModel(context, specialiteCode);
            DataContext = _viewModel;
        }

        private void ExporterPdfButton_Click(object sender, RoutedEventArgs e)
        {
            // The proposed name joins the view model's NomSpecialite and today's date as yyyyMMdd.
            var dialogue = new SaveFileDialog
            {
                Filter = "Document PDF (*.pdf)|*.pdf",
                FileName = $"Statistiques_{_viewModel.NomSpecialite}_{DateTime.Now:yyyyMMdd}.pdf"
            };

            // ShowDialog returns bool?, so a cancelled or closed dialog (false or null) leaves
            // without writing anything.
            if (dialogue.ShowDialog(this) != true)
                return;

            // Any exception from PDF generation is shown in an error box and does not escape the
            // click handler.
            try
            {
                new PdfGenerationService().GenererPdfStatistiquesMetier(_viewModel, dialogue.FileName);
                MessageBox.Show("Le PDF a été enregistré :\n" + dialogue.FileName, "Export PDF", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
