/*
 * Window class whose only behavior is loading its XAML-defined content.
 */
namespace UpgradeTruboGear
{
    using System.Windows;

    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }
    }
}
