using System.Windows;
using System.Windows.Controls;

namespace Seldelio.AP.AC30Motor.plugin
{
	/// <summary>
	/// Interaction logic for MotorUC.xaml
	/// </summary>
	public partial class MotorUC : UserControl
	{
		public MotorUC()
		{
			// Loads the XAML; the named controls stay null until this runs.
			this.InitializeComponent();
		}
	}
}
