/*
 * A modal chooser: hovering one of the window's borders outlines it green and leaving restores
 * grey, while a left click records which border was pressed in Mode and closes the window. Callers
 * read Mode after the window has closed, and Mode stays None if the window closes any other way.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.Modules.RegisterDir
{
	/// <summary>
	/// RegisterFrom.xaml 的交互逻辑
	/// </summary>
	public partial class RegisterFrom : Window
	{
		/// <summary>
		/// Both brushes are static, so every instance shares them and each border switches between
		/// these two.
		/// </summary>
		private static Brush selecttedBorder = Viewer.View.CoreHelper.ToBrush("#00FF00");
		private static Brush unselecttedBorder = Viewer.View.CoreHelper.ToBrush("#606060");
		public enum RegisterMode { None, Evaluation, Profressional }
		public RegisterMode Mode { get; set; } = RegisterMode.None;
		public RegisterFrom()
		{
			this.InitializeComponent();
		}

		private void Border_MouseMove(object sender, MouseEventArgs e)
		{
			Border select = sender as Border;
			select.BorderBrush = selecttedBorder;
		}

		/// <summary>
		/// Only borders named "evaluation" or "profressional" change Mode, and any other border
		/// that uses this handler closes the window with Mode unchanged.
		/// </summary>
		private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Border select = sender as Border;
			if (select.Name == "evaluation")
			{
				Mode = RegisterMode.Evaluation;
			}
			else if (select.Name == "profressional")
			{
				Mode = RegisterMode.Profressional;
			}
			this.Close();
		}

		private void Border_MouseLeave(object sender, MouseEventArgs e)
		{
			Border select = sender as Border;
			select.BorderBrush = unselecttedBorder;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{

		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}
	}
}
