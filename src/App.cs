using System.Windows;

namespace AlteRen
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {

  }
}
