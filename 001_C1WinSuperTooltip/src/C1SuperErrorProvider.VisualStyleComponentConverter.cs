/*
 * Type converter for the owner's ToolTip property; it always reports sub-properties, so the
 * designer can expand the assigned C1SuperTooltip.
 */
namespace C1.Win.SuperTooltip
{
	using System.ComponentModel;

	public partial class C1SuperErrorProvider
	{

		internal class VisualStyleComponentConverter : ComponentConverter
		{
			public VisualStyleComponentConverter()
				: base(typeof(C1SuperTooltip))
			{
			}

			public override bool GetPropertiesSupported(ITypeDescriptorContext context)
			{
				return true;
			}
		}
	}
}
