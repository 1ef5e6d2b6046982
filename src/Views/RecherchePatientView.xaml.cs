/*
 * Shows the patient search grid and reports the row the user selects through PatientSelectionne.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PatientManager.Models;
using PatientManager.ViewModels;

namespace PatientManager.Views
{
    public partial class RecherchePatientView : UserControl
    {
        public event Action<Patient>? PatientSelectionne;

        public RecherchePatientView(PatientManagerContext context)
        {
            InitializeComponent();

            // A host that sets DataContext after construction replaces this view model.
            DataContext = new RecherchePatientViewModel(context);
        }

        private void PatientDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event fires only when the DataContext is a search view model and the selection
            // is a Patient; a cleared selection raises nothing.
            if (DataContext is RecherchePatientViewModel vm &&
                PatientDataGrid.SelectedItem is Patient patientSelectionne)
            {
                PatientSelectionne?.Invoke(patientSelectionne);
            }
        }
    }
}
