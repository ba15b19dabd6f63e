/*
 * Shows a reusable two-button confirmation dialog whose text and outcomes are supplied by the
 * caller. The caller fills the four text fields and then calls `UpdateFormValues` to copy them
 * onto the controls, so it must set the text before that call. Each button runs its action first
 * and then closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bluetooth_Control_Software
{
    /// <summary>
    /// Interaction logic for PromptPopupWindow.xaml
    /// </summary>
    public partial class PromptPopupWindow : Window
    {
        public PromptPopupWindow()
        {
            InitializeComponent();
        }
        public System.Action performPositiveAction { get; internal set; }//Backing property
        public System.Action performNegativeAction { get; internal set; }//Backing property
        public string TitleText = "";//public because this is a dialog box
        public string PromptText = "";
        public string NegativeText = "";
        public string PositiveText = "";

        public void UpdateFormValues()
        {
            // Text is copied only here, so changing the fields after this call does not change
            // what is shown.
            label_Title.Content = TitleText;
            textBlock_Prompt.Text = PromptText;
            button_Positive.Content = PositiveText;
            button_Negative.Content = NegativeText;
        }
        #region Control Events
        private void TopBanner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void Button_Exit_Click(object sender, RoutedEventArgs e)
        {
            // Exit closes the dialog without running either action.
            this.Close();
        }
        private void Button_Positive_Click(object sender, RoutedEventArgs e)
        {
            // `performPositiveAction` is called without a null check, so it must be assigned
            // before the positive button can be clicked.
            performPositiveAction();
            this.Close();
        }
        private void Button_Negative_Click(object sender, RoutedEventArgs e)
        {
            // The negative action is optional. The dialog closes whether or not one was assigned.
            if(performNegativeAction != null)
            {
                performNegativeAction();
            }            
            this.Close();
        }
        #endregion
    }
}
