/*
 * The button kinds the skin's XAML names. They add nothing to WPF's own buttons: their pictures
 * come from the skin's styles, and their Tag, GroupName, IsChecked and Click events are WPF's.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Zalvazo.WPF_ControlLib
{
	/// <summary>
	/// Push button drawn as a picture (the social links)
	/// </summary>
	public class ImageButton : Button
	{
	}

	/// <summary>
	/// Radio button drawn as a picture (flags, curve presets)
	/// </summary>
	public class ImageRadioButton : RadioButton
	{
	}

	/// <summary>
	/// Radio button whose content may be any object (curve type, progress tabs)
	/// </summary>
	public class ObjectRadioButton : RadioButton
	{
	}

	/// <summary>
	/// Check box drawn as a picture; a ToggleButton, so ToggleButton.Checked triggers find it
	/// </summary>
	public class ImageCheckBox : CheckBox
	{
	}
}
