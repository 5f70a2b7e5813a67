using System.Windows;
using System.Windows.Controls;
using CYTEREN.UI.Models.Dialogs.Settings;

namespace CYTEREN.UI.Views.Dialogs.Settings.ExpertMode
{
	/// <summary>
	/// A custom template selector for selecting appropriate data templates
	/// based on the Type of ExpertModeSettingsProperty items
	/// </summary>
	public class ExpertModeTemplateSelector : DataTemplateSelector
	{
		/// <summary>
		/// Gets or sets the data template to use for boolean properties
		/// </summary>
		public DataTemplate? CheckBoxTemplate
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the data template to use for string properties
		/// </summary>
		public DataTemplate? TextBoxTemplate
		{
			get;
			set;
		}

		/// <summary>
		/// Selects the appropriate template based on the item's type
		/// </summary>
		/// <param name="item">The data item</param>
		/// <param name="container">The container element</param>
		/// <returns>The appropriate data template</returns>
		public override DataTemplate? SelectTemplate(object item, DependencyObject container)
		{
			// Items that are not ExpertModeSettingsProperty fall back to the base selector, so
			// other rows still get a template.
			if (item is not ExpertModeSettingsProperty property)
			{
				return base.SelectTemplate(item, container);
			}

			// Return the CheckBox template for boolean properties
			if (property.Type == typeof(bool))
			{
				// Returns null if the template was never assigned.
				return CheckBoxTemplate;
			}

			// Return the TextBox template for all other property types
			return TextBoxTemplate;
		}
	}
}
