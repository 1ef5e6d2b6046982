using System;
using System.Windows;
using System.Windows.Controls;
using PatientManager.Helpers;
using PatientManager.Services;

namespace PatientManager.Views
{
    /// <summary>
    /// Saisie d'une clé de licence signée par le fournisseur pour cette machine. La vérification
    /// reste entièrement dans LicenceService.EnregistrerLicence.
    /// </summary>
    public partial class LicenceView : UserControl
    {
        private readonly LicenceService _licenceService;

        public event EventHandler LicenceEnregistree;

        public LicenceView(LicenceService licenceService)
        {
            InitializeComponent();
            _licenceService = licenceService;

            // The key must carry this identifier. When it cannot be read, the reason is shown
            // instead.
            try
            {
                MachineIdTextBox.Text = MachineIdHelper.GetMachineId();
            }
            catch (Exception ex)
            {
                MachineIdTextBox.Text = ex.Message;
            }
        }

        private void EnregistrerButton_Click(object sender, RoutedEventArgs e)
        {
            MessageTextBlock.Text = string.Empty;

            if (_licenceService.EnregistrerLicence(CleLicenceTextBox.Text.Trim(), IdentifiantClientTextBox.Text.Trim(),
                                                   InformationsClientTextBox.Text.Trim(), EmailTextBox.Text.Trim()))
            {
                LicenceEnregistree?.Invoke(this, EventArgs.Empty);
                return;
            }

            MessageTextBlock.Text = "Clé de licence invalide, ou établie pour une autre machine ou un autre client.";
        }
    }
}
