using System.Windows;

namespace PatientManager
{
    /// <summary>
    /// Point d'entrée : StartupUri ouvre MainWindow, qui prépare la base et affiche les pages.
    /// </summary>
    public partial class App : Application
    {
    }
}
