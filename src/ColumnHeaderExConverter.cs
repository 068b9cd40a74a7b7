using System;
using System.ComponentModel;
using System.Reflection;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace EvteTo.CustomControls
{
	/// <summary>
	/// Lets the designer write a ColumnHeaderEx as new ColumnHeaderEx() and its properties.
	/// </summary>
	public class ColumnHeaderExConverter : TypeConverter
	{
		#region public methods
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// InstanceDescriptor support lets the designer write code that rebuilds the object.
			if (destinationType == typeof(InstanceDescriptor))
			{
				return true;
			}
			return base.CanConvertTo (context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
		{
			if ((destinationType == typeof(InstanceDescriptor)) && value is ColumnHeaderEx)
			{
				// ColumnHeaderEx needs a public default constructor; without one the base converter's
				// result is used.
				ConstructorInfo ci = typeof(ColumnHeaderEx).GetConstructor(new Type[] {});
				if (ci != null)
				{
					// The descriptor is incomplete (false), so the designer also serializes the
					// public properties after calling the default constructor.
					return new InstanceDescriptor(ci, null, false);
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
		#endregion
	}
}
