/*
 * Exposes resource strings as static properties; nothing is cached here, so every read calls
 * Resource.GetString again with its literal key.
 */
using EvteTo.CustomControls.Localization;

namespace EvteTo.CustomControls
{
	/// <summary>
	/// Strongly typed access to the strings of VMControlsStrings that Format and DiskCapControl read.
	/// Each key is the member name with '.' for '_'.
	/// </summary>
	internal static class MeltaZaStrings
	{
		/// <summary>
		/// The lookup uses the quoted key, not the property name, so renaming a property leaves its
		/// key unchanged and the two must be kept in step by hand.
		/// </summary>
		internal static string Common_Util_BVar { get { return Resource.GetString("Common.Util.BVar"); } }
		internal static string Common_Util_KBVar { get { return Resource.GetString("Common.Util.KBVar"); } }
		internal static string Common_Util_MBVar { get { return Resource.GetString("Common.Util.MBVar"); } }
		internal static string Common_Util_GBVar { get { return Resource.GetString("Common.Util.GBVar"); } }
		internal static string Common_Util_TBVar { get { return Resource.GetString("Common.Util.TBVar"); } }
		/// <summary>
		/// These KBpsVar keys and the KbpsVar2 keys below differ in letter case and suffix, so they
		/// name distinct resources and must not be merged.
		/// </summary>
		internal static string Common_Util_KBpsVar { get { return Resource.GetString("Common.Util.KBpsVar"); } }
		internal static string Common_Util_MBpsVar { get { return Resource.GetString("Common.Util.MBpsVar"); } }
		internal static string Common_Util_GBpsVar { get { return Resource.GetString("Common.Util.GBpsVar"); } }
		internal static string Common_Util_TBpsVar { get { return Resource.GetString("Common.Util.TBpsVar"); } }
		internal static string Common_Util_KbpsVar2 { get { return Resource.GetString("Common.Util.KbpsVar2"); } }
		internal static string Common_Util_MbpsVar2 { get { return Resource.GetString("Common.Util.MbpsVar2"); } }
		internal static string Common_Util_GbpsVar2 { get { return Resource.GetString("Common.Util.GbpsVar2"); } }
		internal static string Common_Util_TbpsVar2 { get { return Resource.GetString("Common.Util.TbpsVar2"); } }
		/// <summary>
		/// Every key in this group shares the Common.Util prefix, while the DiskCapControl keys
		/// below carry the full namespace and class path.
		/// </summary>
		internal static string Common_Util_strUnknown { get { return Resource.GetString("Common.Util.strUnknown"); } }
		/// <summary>
		/// ParamsSecond and ParamsSeconds are separate keys; a caller picks one of them.
		/// </summary>
		internal static string Common_Util_ParamsSecond { get { return Resource.GetString("Common.Util.ParamsSecond"); } }
		internal static string Common_Util_ParamsSeconds { get { return Resource.GetString("Common.Util.ParamsSeconds"); } }
		internal static string Common_Util_MinutesVar { get { return Resource.GetString("Common.Util.MinutesVar"); } }
		internal static string Common_Util_HoursVar { get { return Resource.GetString("Common.Util.HoursVar"); } }
		internal static string Common_Util_DaysVar { get { return Resource.GetString("Common.Util.DaysVar"); } }
		/// <summary>
		/// These keys follow the same pattern of property name with dots for underscores, but start
		/// from the EvteTo namespace rather than Common.
		/// </summary>
		internal static string EvteTo_CustomControls_DiskCapControl_MBDisplay { get { return Resource.GetString("EvteTo.CustomControls.DiskCapControl.MBDisplay"); } }
		internal static string EvteTo_CustomControls_DiskCapControl_GBDisplay { get { return Resource.GetString("EvteTo.CustomControls.DiskCapControl.GBDisplay"); } }
		internal static string EvteTo_CustomControls_DiskCapControl_TBDisplay { get { return Resource.GetString("EvteTo.CustomControls.DiskCapControl.TBDisplay"); } }
	}
}
