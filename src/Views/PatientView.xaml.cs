using System.Windows.Controls;

namespace PatientManager.Views
{
    /// <summary>
    /// Interaction logic for PatientView.xaml
    /// </summary>
    public partial class PatientView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; there is no other code-behind logic.
        /// </summary>
        public PatientView()
        {
            InitializeComponent();
        }
    }
}
