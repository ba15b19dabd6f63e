using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Bluetooth_Control_Software
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }

        public void ProgressWindow_SetTitle(string title)
        {
            label_Title.Content = title;
        }

        /// <summary>
        /// The callers keep the UI thread busy (transfer loops, Thread.Sleep), so the dispatcher is
        /// run through the Render priority here to repaint the bar at once.
        /// </summary>
        public void ProgressWindow_UpdateProgress(int percent)
        {
            progressBar_Progress.Value = percent;
            Dispatcher.Invoke(DispatcherPriority.Render, new Action(delegate { }));
        }

        private void TopBanner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
