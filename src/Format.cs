using System;

namespace EvteTo.CustomControls
{
	/// <summary>
	/// Static display helpers for percentages, sizes, rates, times and license-server strings.
	/// </summary>
	public class Format
	{
		/// <summary>
		/// Specify how to format floats.
		/// </summary>
		public delegate string Delegate(float value);
		
		/// <summary>
		/// Generate a percentage string for a scaled integer.
		/// </summary>
		/// <param name="value">Scaled integer (10 = 1 '%') to convert to string.</param>
		/// <param name="precision">Number of digits after decimal point.</param>
		/// <returns>Formatted string as per value.</returns>
		public static string Mil(float value, int precision)
		{
			string format = "F" + precision;
			
			// The value is in tenths of a percent. Example: 125 with precision 1 gives "12.5%".
			return (value/10).ToString(format) + "%";
		}

		/// <summary>
		/// Generate a storage size string for a floating point value.  This value can be any
		/// measurement of storage size (e.g. 1024 bytes, 4 megabytes) or can be a storage
		/// measurement per unit time, (e.g. 2048 kilobytes/second).
		/// </summary>
		/// <param name="value">Storage size to convert to string.</param>
		/// <param name="precision">Number of digits after decimal point.</param>
		/// <param name="unitsIn">Units for the value.  These will be scaled either up
		/// or down from there.  <code>null</code> or "" signify the default, which
		/// is the number of bytes.  Other accepted formats are "k" for kilobytes,
		/// "m" for megabytes, "g" for gigabytes, and "t" for terabytes.</param>
		/// <param name="unitsOut">Units for output.  The normal display routines
		/// attempt to display the number with the minimum number of digits before
		/// the decimal point.  In some cases we need to force the units to a particular
		/// type tough.  To do this pass one of the above units types.  The function
		/// will then do the conversion.</param>
		/// <param name="unitsBase">The base units to output e.g. "b" or "bps".  This
		/// should be the same as pass in as unitsIn.</param>
		/// <param name="kb">In some cases "kb" will be 1024 and in others it will be
		/// 1000.  Generally, for bytes this will be 1024 and for bits this will be 1000.</param>
		/// <returns>Formatted string as per <code>value, units, in, out, base</code>
		/// params.</returns>
		public static string Storage(float value, int precision, string unitsIn, string unitsOut, string unitsBase, long kb)
		{            
			// With kb 1024, tb is 1099511627776. With 1000, tb is 10^12. Both fit in a long.
			long	mb	= kb * kb;
			long	gb	= mb * kb;
			long	tb	= gb * kb;
			
			// convert the in to bytes
			if ( null != unitsIn )
			{
				// A null, "" or unrecognised unitsIn leaves the value in base units.
				switch (  unitsIn )
				{
					case "k":
						value = value * kb;
						break;
					
					case "m":
						value = value * mb;
						break;
					
					case "g":
						value = value * gb;
						break;
					
					case "t":
						value = value * tb;
						break;
				}
			}
			
			// now output our string with the best fit.  If we've been required to display
			// the value in a particular units then conversion happens here, otherwise we
			// use the units of maximum resolution.
			string suf = "";
			// With unitsOut null, the largest unit the value reaches is chosen. Otherwise unitsOut
			// forces the unit. Any unitsOut other than k/m/g/t falls to the last branch and is not
			// scaled. Example: Net(2000) is 2000000 bps, which gives 2 with the Mbps text.
			if ((value >= tb && null == unitsOut) || (null != unitsOut && "t" == unitsOut))
			{
				value /= tb;
				suf = "T";
			}
			else if ((value >= gb && null == unitsOut) || (null != unitsOut && "g" == unitsOut))
			{
				value /= gb;
				suf = "G";
			}
			else if ((value >= mb && null == unitsOut) || (null != unitsOut && "m" == unitsOut))
			{
				value /= mb;
				suf = "M";
			}
			else if ((value >= kb && null == unitsOut) || (null != unitsOut && "k" == unitsOut))
			{
				value /= kb;
				suf = "K";
			}
			else
			{
				if ( "" != unitsBase )
					suf = "";
			}
			
			// add on the default
			suf += unitsBase;

			// Only the listed prefix and base pairs get localized text, and the match is
			// case-sensitive. Any other combination, such as a plain "bps", keeps its text.
			switch (suf)
			{
				case "KBps":
					suf = MeltaZaStrings.Common_Util_KBpsVar;
					break;
				case "MBps":
					suf = MeltaZaStrings.Common_Util_MBpsVar;
					break;
				case "GBps":
					suf = MeltaZaStrings.Common_Util_GBpsVar;
					break;
				case "TBps":
					suf = MeltaZaStrings.Common_Util_TBpsVar;
					break;
				case "Kbps":
					suf = MeltaZaStrings.Common_Util_KbpsVar2;
					break;
				case "Mbps":
					suf = MeltaZaStrings.Common_Util_MbpsVar2;
					break;
				case "Gbps":
					suf = MeltaZaStrings.Common_Util_GbpsVar2;
					break;
				case "Tbps":
					suf = MeltaZaStrings.Common_Util_TbpsVar2;
					break;
				case "TB":
					suf = MeltaZaStrings.Common_Util_TBVar;
					break;
				case "GB":
					suf = MeltaZaStrings.Common_Util_GBVar;
					break;
				case "MB":
					suf = MeltaZaStrings.Common_Util_MBVar;
					break;
				case "KB":
					suf = MeltaZaStrings.Common_Util_KBVar;
					break;
				case "B":
					suf = MeltaZaStrings.Common_Util_BVar;
					break;
				default:
					break;
			}

			// do the final formatting
			System.Globalization.NumberFormatInfo formatInfo = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.Clone() as System.Globalization.NumberFormatInfo;
			formatInfo.NumberDecimalDigits = precision;
			return value.ToString("n", formatInfo) + " " + suf;
		}
                
		/// <summary>
		/// Generate a storage size string for a floating point value.  This value can be any
		/// measurement of storage size (e.g. 1024 bytes, 4 megabytes) or can be a storage
		/// measurement per unit time, (e.g. 2048 kilobytes/second).
		/// </summary>
		/// <param name="value">Storage size to convert to string.</param>
		/// <param name="precision">Number of digits after decimal point.</param>
		/// <param name="unitsIn">Units for the value.  These will be scaled either up
		/// or down from there.  <code>null</code> or "" signify the default, which
		/// is the number of bytes.  Other accepted formats are "k" for kilobytes,
		/// "m" for megabytes, "g" for gigabytes, and "t" for terabytes.</param>
		/// <param name="unitsOut">Units for output.  The normal display routines
		/// attempt to display the number with the minimum number of digits before
		/// the decimal point.  In some cases we need to force the units to a particular
		/// type tough.  To do this pass one of the above units types.  The function
		/// will then do the conversion.</param>
		/// <param name="unitsBase">The base units to output e.g. "b" or "bps".  This
		/// should be the same as pass in as unitsIn.</param>
		/// <param name="kb">In some cases "kb" will be 1024 and in others it will be
		/// 1000.  Generally, for bytes this will be 1024 and for bits this will be 1000.</param>
		/// <param name="showLabel">show base units label?</param>
		/// <returns>Formatted string as per <code>value, units, in, out, base</code>
		/// params.</returns>
		public static string Storage(float value, int precision, string unitsIn, 
			string unitsOut, string unitsBase, long kb, bool showLabel)
		{
			string result = Storage(value, precision, unitsIn, unitsOut, unitsBase, kb);
			
			if (!showLabel && (unitsBase != null) && (unitsBase.Length > 0))
			{
				// Works only when the suffix text contains unitsBase. Example: for "2 Mbps" with
				// "bps", loc is 3, and cutting from 1 leaves "2".
				int loc = result.LastIndexOf(unitsBase);
				if (loc != -1)
				{
					// step back to the space character before the unit and its prefix, if any
					loc = result.LastIndexOf(' ', loc);
					result = result.Remove(loc, result.Length - loc);
				}
			}
			
			return result;
		}

		/// <summary>
		/// Generate a string for a time interval. (e.g. 1 Hour 2 Minutes 11 Seconds).
		/// </summary>
		/// <param name="t">Time interval to convert to string.</param>
		/// <returns>Formatted string as per <code>t</code>.</returns>
		public static string Time(int t)
		{
			// -1 means unknown.
			if (t == -1)
			{
				return MeltaZaStrings.Common_Util_strUnknown;
			}
			// Splits seconds into days, hours, minutes and seconds. Under 120 s shows seconds, so
			// 95 gives 95 seconds. Under 2 h shows minutes, so 3700 gives 61 minutes. Under a day
			// shows hours. Anything longer shows whole days only.
			int s = t%60;
            									
			t = (t - s)/60;										

			int m = t%60;
			t = (t - m)/60;

			int h = t%24;
			t = (t - h)/24;

			int d = t;

			// if minutes, seconds only (no hours or days)
			if ((m < 2) & (h < 1) & (d < 1))
			{
				s += (m * 60);
				// The singular form is used for 0 and 1.
				return string.Format(((s>1)? MeltaZaStrings.Common_Util_ParamsSeconds : MeltaZaStrings.Common_Util_ParamsSecond), s);
			}
			else if ((h < 2) & (d < 1))
			{
				return string.Format(MeltaZaStrings.Common_Util_MinutesVar, ((m) + (60 * h)));
			}
			else if (d < 1)
			{
				return string.Format(MeltaZaStrings.Common_Util_HoursVar, ((h) + (24 * d)));
			}
			else
			{
				return string.Format(MeltaZaStrings.Common_Util_DaysVar, d);
			}
		}
		
		public static string Date(System.DateTime date)
		{
			return date.ToString();
		}

		
		/// <summary>
		/// Convenience CPU float formatting delegate.
		/// </summary>
		public static Delegate CpuDelegate = new Delegate(Cpu);

		/// <summary>
		/// Convenience Memory float formatting delegate.
		/// </summary>
		public static Delegate MemDelegate = new Delegate(Mem);
		/// <summary>
		/// Convenience Disk float formatting delegate.
		/// </summary>
		public static Delegate DskDelegate = new Delegate(Dsk);
		/// <summary>
		/// Convenience network float formatting delegate.
		/// </summary>
		public static Delegate NetDelegate = new Delegate(Net);		

		/// <summary>
		/// Convenience CPU formatting delegate - on a floating point value.
		/// </summary>
		/// <param name="value">The floating point number to format.</param>
		/// <returns>A formatting decimal string for the value.</returns>
		private static string Cpu(float value)
		{
			return Mil(value, 0);
		}

		/// <summary>
		/// Convenience memory formatting delegate - on a floating point value.
		/// </summary>
		/// <param name="value">The floating point number to format.</param>
		/// <returns>A formatting decimal string for the value.</returns>
		private static string Mem(float value)
		{
			return Storage(value, 0, "k", null, "B", Common.Constants.Kilobyte);
		}

		/// <summary>
		/// Convenience disk formatting delegate - on a floating point value.
		/// </summary>
		/// <param name="value">The floating point number to format.</param>
		/// <returns>A formatting decimal string for the value.</returns>
		private static string Dsk(float value)
		{
			return Storage(value, 0, "k", null, "Bps", 1000);
		}

		/// <summary>
		/// Convenience network formatting delegate - on a floating point value.
		/// </summary>
		/// <param name="value">The floating point number to format.</param>
		/// <returns>A formatting decimal string for the value.</returns>
		private static string Net(float value)
		{
			return Storage(value, 0, "k", null, "bps", 1000);
		}
		
		// LicenseServerFromFlexNet: Display longform string as user-editable string
		// LicenseServerToFlexNet: Convert user input to longform scheme.
		public static string LicenseServerFromFlexNet(string sServerString)
		{
			// Turns "port@host" into user text. The default port 27000 is dropped, so "27000@lic"
			// gives "lic" and "27001@lic" gives "lic:27001". Any other '@' count returns the text
			// before the first '@'.
			string[] sTardParts = sServerString.Split('@');
			if ( 2 == sTardParts.Length )
			{
				if ( "27000" == sTardParts[0] )
					return sTardParts[1];
				else
					return string.Format("{0}:{1}", sTardParts[1], sTardParts[0] );
			}
			else
				return sTardParts[0];
		}
		public static string LicenseServerToFlexNet(string sUserString)
		{
			// Reverses the display form. "host:port" becomes "port@host" and a bare host gets port
			// 27000. A single part that already contains '@' passes through. Beyond two ':' parts,
			// only the first two are used.
			string[] sUserParts = sUserString.Split(':');
			if ( 1 == sUserParts.Length )
				if ( -1 != sUserParts[0].IndexOf('@') )
					return sUserParts[0];
				else
					return string.Format("27000@{0}", sUserParts[0]);
			else
				return string.Format("{0}@{1}", sUserParts[1], sUserParts[0] );
		}
		
	}
}
