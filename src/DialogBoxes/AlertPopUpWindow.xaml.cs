/*
 * Borderless confirmation dialog. Callers set the three text fields, call UpdateFormValues before
 * showing, and assign performAction; performCloseWindow runs only from the exit button.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bluetooth_Control_Software.DialogBoxes
{
	/// <summary>
	/// Interaction logic for AlertPopUpWindow.xaml
	/// </summary>
	public partial class AlertPopUpWindow : Window
	{
		public Action performAction { get; internal set; }
		public Action performCloseWindow { get; internal set; }

		public string TitleText = "";
		public string PromptText = "";
		public string ConfirmationText = "";

		public AlertPopUpWindow()
		{
			InitializeComponent();
		}

		public void UpdateFormValues()
		{
			label_Title.Content = TitleText;
			textBlock_Prompt.Text = PromptText;
			button_Confirm.Content = ConfirmationText;
		}

		private void TopBanner_MouseDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void Button_Exit_Click(object sender, RoutedEventArgs e)
		{
			performCloseWindow?.Invoke();
			Close();
		}

		private void Button_Confirm_Click(object sender, RoutedEventArgs e)
		{
			// This must be set before confirm is clicked.
			performAction();
			Close();
		}
	}
}
