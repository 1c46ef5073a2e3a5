/*
 * Shows an empty grid and has no behaviour beyond loading its markup.
 */
namespace Zalvazo.Branding.ProFlightCombat
{
    using System.Windows;
    using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for Hatchings.xaml
	/// </summary>
	public partial class Hatchings : UserControl
	{
		public Hatchings()
		{
			this.InitializeComponent();
		}
    }
}
