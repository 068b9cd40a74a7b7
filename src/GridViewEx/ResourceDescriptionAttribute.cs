/*
 * Treats the description text as a resource key and, on first read, swaps it for the matching
 * string from the assembly resources.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Resources;
using EvteTo.CustomControls.GridViewEx;

namespace EvteTo.CustomControls.GridViewEx
{
   [AttributeUsage(AttributeTargets.All)]
   internal sealed class ResourceDescriptionAttribute : DescriptionAttribute
   {
      private bool replaced;

      public ResourceDescriptionAttribute(string description)
         : base(description)
      {

      }

      public override String Description
      {
         get
         {
            // The flag is set first because reading Description on the next line re-enters this
            // getter, which then returns the raw key instead of recursing. If no resource matches,
            // GetString returns null and that becomes the description.
            if (!replaced)
            {
               replaced = true;
               DescriptionValue = Resource.ResourceManager.GetString(Description);
            }

            return base.Description;
         }
      }
   }
}
