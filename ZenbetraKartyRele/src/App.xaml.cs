using System.Windows;

namespace Zenbetra.KartyRele
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
