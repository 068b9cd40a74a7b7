/*
 * Lets the designer write a ViewEx into code as a call to its parameterless constructor with no
 * arguments; isComplete is false, so the property values are still written separately. Any other
 * value or target type, or a missing parameterless constructor, falls back to the base
 * TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace EvteTo.CustomControls
{
	/// <summary>
	/// Summary description for ViewExConverter.
	/// </summary>
	public class ViewExConverter : TypeConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(InstanceDescriptor))
			{
				return true;
			}
			return base.CanConvertTo (context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
		{
			if ((destinationType == typeof(InstanceDescriptor)) && value is ViewEx)
			{
				ConstructorInfo ci = typeof(ViewEx).GetConstructor(new Type[] {});
				if (ci != null)
				{
					return new InstanceDescriptor(ci, null, false);
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
