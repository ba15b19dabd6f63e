/*
 * Expands and collapses two hover menus, recall preset and mute zone, by animating the height of
 * whichever Border raised the mouse event. Both handlers work the same way: the Border's Tag picks
 * which title and list grids to swap and which grid height becomes the animation target. On enter
 * the list (78 high in XAML) is shown and the border grows to it; on leave the title (26) returns
 * and the border shrinks back.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Bluetooth_Control_Software.Usercontrols
{
	/// <summary>
	/// Interaction logic for ComboBox_CollapsibleDropdown.xaml
	/// </summary>
	public partial class ComboBox_CollapsibleDropdown : UserControl
	{
		public ComboBox_CollapsibleDropdown()
		{
			InitializeComponent();

			// The control is sized as a fraction of the main window, so an 840 by 768 window gives
			// 100 by 26; the cast throws if the main window is not a MainWindow.
			Width = ((MainWindow)Application.Current.MainWindow).Width * 100 / 840;
			Height = ((MainWindow)Application.Current.MainWindow).Height * 26 / 768;
			// Starts collapsed, with titles shown and lists hidden, which is the same state the
			// leave handler restores.
			grid_muteOutput_Title.Visibility = Visibility.Visible;
			grid_muteOutput_List.Visibility = Visibility.Hidden;
			grid_recallPreset_Title.Visibility = Visibility.Visible;
			grid_recallPreset_List.Visibility = Visibility.Hidden;
		}

		private void ComboBox_MouseEnterAction(object sender, MouseEventArgs e)
		{
			Border border = sender as Border;

			DoubleAnimation animation = new DoubleAnimation();
			double animationDestination = 0;
			// The Tag is set in XAML, and a Border without one throws here.
			string tag = border.Tag.ToString();

			switch (tag)
			{
				case "RecallPreset":
					animationDestination = grid_recallPreset_List.Height;
					grid_recallPreset_Title.Visibility = Visibility.Hidden;
					grid_recallPreset_List.Visibility = Visibility.Visible;

					break;
				case "MuteZone":
					animationDestination = grid_muteOutput_List.Height;
					grid_muteOutput_Title.Visibility = Visibility.Hidden;
					grid_muteOutput_List.Visibility = Visibility.Visible;

					break;
				// An unknown tag leaves the destination at 0, so the border animates to zero
				// height.
				default:
					Console.WriteLine("ComboBox_MouseEnterAction switch param not found. Param was " + tag);
					break;
			}

			animation.To = animationDestination;
			animation.Duration = TimeSpan.FromSeconds(0.5);
			animation.AutoReverse = false;
			animation.RepeatBehavior = new RepeatBehavior(1);
			// Without From, the animation starts at the current animated height, so a quick enter
			// then leave reverses smoothly; the final Height is held afterwards.
			border.BeginAnimation(HeightProperty, animation);
		}

		private void ComboBox_MouseLeaveAction(object sender, MouseEventArgs e)
		{
			Border border = sender as Border;

			DoubleAnimation animation = new DoubleAnimation();
			double animationDestination = 0;
			string tag = border.Tag.ToString();

			switch (tag)
			{
				case "RecallPreset":
					animationDestination = grid_recallPreset_Title.Height;
					grid_recallPreset_Title.Visibility = Visibility.Visible;
					grid_recallPreset_List.Visibility = Visibility.Hidden;

					break;
				case "MuteZone":
					animationDestination = grid_muteOutput_Title.Height;
					grid_muteOutput_Title.Visibility = Visibility.Visible;
					grid_muteOutput_List.Visibility = Visibility.Hidden;

					break;
				default:
					Console.WriteLine("ComboBox_MouseLeaveAction switch param not found. Param was " + tag);
					break;
			}

			animation.To = animationDestination;
			animation.Duration = TimeSpan.FromSeconds(0.5);
			animation.AutoReverse = false;
			animation.RepeatBehavior = new RepeatBehavior(1);
			border.BeginAnimation(HeightProperty, animation);
		}
	}
}
