using EvteTo.CustomControls.GridViewEx.Visuals;

namespace EvteTo.CustomControls.GridViewEx.Data
{
   /// <summary>
   /// A grid data source whose rows fall into groups, each led by a group header row. The caller
   /// implements it on the list it binds to a GridViewEx; row indexes are list positions.
   /// </summary>
   public interface IGroupDataSource
   {
      bool IsIndexOfGroupHeader(int index);

      /// <summary>
      /// True for a row that is a child of a group.
      /// </summary>
      bool IsItemInGroup(int index);

      int GetGroupChildrenCount(int groupHeaderIndex);

      /// <summary>
      /// The element that draws the group header row; the grid sets its bounds and state.
      /// </summary>
      GroupHeaderElement GetGroupHeaderElement(int groupHeaderIndex);

      bool IsGroupExpanded(int groupHeaderIndex);

      void CollapseGroup(int groupHeaderIndex);

      void ExpandGroup(int groupHeaderIndex);

      void CollapseOrExpandGroup(int groupHeaderIndex);
   }

   /// <summary>
   /// Filters a list by a text looked for in the named properties; handed in by the caller.
   /// </summary>
   public interface IStringPropertyFilter
   {
      void SetFilter(string[] propertyNames, string text);
   }
}
