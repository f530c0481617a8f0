using System.Windows;
using FactoryTool.Models;
using System.Windows.Threading;

namespace FactoryTool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

    }
}
