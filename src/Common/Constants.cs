/*
 * Byte counts of binary size units, each 1024 times the next smaller.
 */
namespace EvteTo.CustomControls.Common
{
	public class Constants
	{
		public const long Terabyte = 1099511627776;
		public const long Gigabyte = 1073741824;
		public const long Megabyte = 1048576;
		public const long Kilobyte = 1024;
	}
}
