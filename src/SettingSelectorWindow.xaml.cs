/*
 * Presents a two-way choice between retrieving existing settings and creating new ones, with the
 * outcome supplied by the caller. Both `performRetrieveExistingAction` and
 * `performCreateNewAction` are called without a null check, so the caller must assign both before
 * the dialog is shown. Each button runs its action and then closes the dialog. Exit closes it
 * without running either action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bluetooth_Control_Software
{
    /// <summary>
    /// Interaction logic for SettingSelectorWindow.xaml
    /// </summary>
    public partial class SettingSelectorWindow : Window
    {
        public SettingSelectorWindow()
        {
            InitializeComponent();
        }

        public System.Action performRetrieveExistingAction { get; internal set; }//Backing property
        public System.Action performCreateNewAction { get; internal set; }//Backing property
        public string TitleText = "";//public because this is a dialog box
        public string PromptText = "";
        public string LeftText = "";
        public string RightText = "";
        public void UpdateFormValues()
        {
        }
        #region Control Events
        private void TopBanner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void Button_Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Button_RetrieveExisting_Click(object sender, RoutedEventArgs e)
        {
            // The action runs while the dialog is still open, and the dialog closes only after the
            // action returns.
            performRetrieveExistingAction();
            this.Close();
        }
        private void Button_CreateNew_Click(object sender, RoutedEventArgs e)
        {
            performCreateNewAction();
            this.Close();
        }
        #endregion
    }
}
