using System.Windows;
using PatientManager.Models;
using PatientManager.ViewModels;

namespace PatientManager.Views
{
    /// <summary>
    /// Statistiques générales du cabinet. Les chiffres sont calculés une fois, à l'ouverture.
    /// </summary>
    public partial class StatistiquesView : Window
    {
        public StatistiquesView(PatientManagerContext context)
        {
            InitializeComponent();
            DataContext = new StatistiquesViewModel(context);
        }
    }
}
