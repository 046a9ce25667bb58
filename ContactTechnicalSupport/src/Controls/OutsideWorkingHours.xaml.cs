/*
 * Keeps keyboard focus on this view's close button. It focuses the button when the control loads
 * and again whenever the main window is restored or maximized, through a hook that is added on
 * Loaded and removed on Unloaded.
 */
using System; 
using System.Windows; 
using System.Windows.Input;
using System.Windows.Controls; 
 
namespace ContactTechnicalSupport.Controls
{
    /// <summary>
    /// Interaction logic for OutsideWorkingHours.xaml
    /// </summary>
    public partial class OutsideWorkingHours : UserControl
    {
        public OutsideWorkingHours()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(OutsideWorkingHours_Loaded);
            this.Unloaded += new RoutedEventHandler(OutsideWorkingHours_Unloaded);
        }

        /// <summary>
        /// Dispatcher.Invoke runs the focus call synchronously on the UI thread.
        /// </summary>
        void MainWindow_StateChanged(object sender, EventArgs e)
        {
            switch (Application.Current.MainWindow.WindowState)
            {
                // Minimized is not listed, so minimizing does nothing; only a restore or a
                // maximize moves focus back to CloseButton.
                case WindowState.Maximized:
                case WindowState.Normal:
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Keyboard.Focus(this.CloseButton);
                    }));
                    break;  
            }
        }

        private void OutsideWorkingHours_Loaded(object sender, RoutedEventArgs e)
        {
            // The main window's restore is followed only while the control is shown.
            Application.Current.MainWindow.StateChanged += MainWindow_StateChanged;
            Keyboard.Focus(this.CloseButton);
        }

        private void OutsideWorkingHours_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler stops the main window's event from holding this control and
            // refocusing it after it has left the tree.
            Application.Current.MainWindow.StateChanged -= MainWindow_StateChanged;
        }
    }
}
