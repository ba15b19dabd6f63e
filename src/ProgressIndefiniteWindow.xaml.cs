/*
 * Shows a title that callers set through ProgressIndefiniteWindow_SetTitle, and dragging the top
 * banner moves the window; unlike ProgressWindow, it takes no progress value.
 */
using System.Windows;
using System.Windows.Input;

namespace Bluetooth_Control_Software
{
    /// <summary>
    /// Interaction logic for ProgressIndefiniteWindow.xaml
    /// </summary>
    public partial class ProgressIndefiniteWindow : Window
    {
        public ProgressIndefiniteWindow()
        {
            InitializeComponent();
        }

        public void ProgressIndefiniteWindow_SetTitle(string title)
        {
            label_Title.Content = title;
        }

        private void TopBanner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
