/*
 * Hosts the report form: the constructor builds the controls before creating the reporter that
 * fills them, and the button passes sending on to that reporter.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlteRen
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    public CrashReporter Reporter;

    public MainWindow()
    {
      InitializeComponent();
      InitializeCrashReporter();
    }

    private void InitializeCrashReporter()
    {
      Reporter = new CrashReporter(this);
    }

    private void button_Click(object sender, RoutedEventArgs e)
    {
      Reporter.ConfirmAndSend();
    }
  }
}
