/*
 * Lets the ComponentModel type system turn text such as "1.5,2,3" into a Double3. The first three
 * comma-separated parts are parsed as doubles with the current culture, and extra parts are
 * ignored. Other source types go to the base converter, and IsValid reuses ConvertFrom, counting
 * any exception as invalid.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using UnityEngine;

namespace Aurora.Converters
{
	public class Double3_Converter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;

			return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value.GetType() != typeof(string))
				return base.ConvertFrom(context, culture, value);
			string input = (string)value;
			string[] inputParts = input.Split(',');
			// Text with fewer than three parts, such as "1,2", is rejected, as is any part that
			// fails to parse.
			if (inputParts.Length < 3)
				throw new NotSupportedException();
			double x = 0;
			if (!double.TryParse(inputParts[0], out x))
				throw new NotSupportedException();
			double y = 0;
			if (!double.TryParse(inputParts[1], out y))
				throw new NotSupportedException();
			double z = 0;
			if (!double.TryParse(inputParts[2], out z))
				throw new NotSupportedException();
			return new Double3(x, y, z);
		}

		public override bool IsValid(ITypeDescriptorContext context, object value)
		{
			if (value.GetType() != typeof(string))
				return base.IsValid(context, value);

			try
			{
				// ConvertFrom ignores the culture for strings, so null is passed.
				ConvertFrom(context, null, value);
			}
			catch
			{
				return false;
			}
			return true;
		}
	}
}
