/*
 * Wraps a grid in a new panel that takes the grid's place in its parent, so a filter strip can be
 * docked above the grid and shown or hidden. The wrapping happens in the constructor if the grid
 * already has a parent, otherwise on the first ParentChanged. AdoptParent copies the grid's
 * position and docking to the panel, swaps the panel in at the grid's child index and fills the
 * panel with the grid. The string filter is handed to the filter control only while it is shown,
 * and the column, advanced-button and event members pass straight through to that control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls.GridViewEx.Data;

namespace EvteTo.CustomControls.GridViewEx.Controls
{
   public class FilterController
   {
      /// <summary>
      /// Kept so a filter requested before the grid has a parent is shown once AdoptParent runs.
      /// </summary>
      private bool mFilterVisible;
      private GridViewEx mGridView;
      private Panel mContainerPanel;
      /// <summary>
      /// The child list of the grid's first parent; once set, later parent changes, including the
      /// grid's move into the container panel, are ignored.
      /// </summary>
      private Control.ControlCollection mParentControlsCollection;

      private GridViewExPropertyFilterControl mFilter;
      private IStringPropertyFilter mStringPropertyFilter;

      /// <summary>
      /// The setter acts only on a real change and stores the flag before ShowFilter or HideFilter
      /// runs, so a later AdoptParent sees the current state.
      /// </summary>
      public bool FilterVisible
      {
         get
         {
            return mFilterVisible;
         }
         set
         {
            if (value)
            {
               if (!mFilterVisible)
               {
                  mFilterVisible = value;
                  ShowFilter();
               }
            }
            else
            {
               if (mFilterVisible)
               {
                  mFilterVisible = value;
                  HideFilter();
               }
            }
         }
      }

      /// <summary>
      /// Handed to the filter control only while the filter is shown; otherwise it is stored and
      /// passed on by the next ShowFilter.
      /// </summary>
      public IStringPropertyFilter StringPropertyFilter
      {
         get
         {
            return mStringPropertyFilter;
         }
         set
         {
            mStringPropertyFilter = value;
            if (mFilterVisible && mContainerPanel != null && mGridView != null)
            {
               mFilter.StringPropertyFilter = mStringPropertyFilter;
            }
         }
      }

      public FilterController(GridViewEx gridView, IStringPropertyFilter stringPropertyFilter)
      {
         mStringPropertyFilter = stringPropertyFilter;

         mGridView = gridView;
         mContainerPanel = new Panel();
         mFilter = new GridViewExPropertyFilterControl();
         mFilter.GridViewEx = gridView;
         // A fixed 30-pixel strip docked to the top of the container panel.
         mFilter.Height = 30;
         mFilter.Dock = DockStyle.Top;

         // The handler is attached before AdoptParent moves the grid, and the parent's collection
         // is recorded first, so the ParentChanged events raised by that move fail the null check
         // in OnGridViewParentChanged.
         mGridView.ParentChanged += OnGridViewParentChanged;
         if (mGridView.Parent != null)
         {
            mParentControlsCollection = mGridView.Parent.Controls;
            mGridView.Parent.BackColorChanged += OnGridViewParentBackColorChanged;
            AdoptParent();
         }
      }

      /// <summary>
      /// Selects the columns that should be used when filtering.
      /// </summary>
      /// <param name="columns">The list of columns with data property names to be used for filtering.</param>
      public void SelectColumnsForFiltering(DataGridViewColumn[] columns)
      {
         mFilter.SetActiveColumns(columns);
      }

      /// <summary>
      /// Sets the list of columns that may possibly be used for filtering.  This list does 
      /// not necessarily include all columns in the GridView.
      /// </summary>
      /// <param name="columns"></param>
      public void SetFilterableColumns(DataGridViewColumn[] columns)
      {
         mFilter.SetFilterableColumns(columns);
      }

      public bool ShowAdvancedFilterButton
      {
         get
         {
            return mFilter.ShowAdvancedFilterButton;
         }
         set
         {
            mFilter.ShowAdvancedFilterButton = value;
         }
      }

      public event EventHandler AdvancedButtonClicked
      {
         add
         {
            mFilter.AdvancedButtonClicked += value;
         }
         remove
         {
            mFilter.AdvancedButtonClicked -= value;
         }
      }

      public event EventHandler FilterCleared
      {
         add
         {
            mFilter.FilterCleared += value;
         }
         remove
         {
            mFilter.FilterCleared -= value;
         }
      }

      private void OnGridViewParentBackColorChanged(object sender, EventArgs e)
      {
         // The sender is the grid's first parent; the grid itself now sits in the container panel.
         mContainerPanel.BackColor = ((Control)sender).BackColor;
      }

      private void OnGridViewParentChanged(object sender, EventArgs e)
      {
         if (mParentControlsCollection == null && mGridView.Parent != null)
         {
            mParentControlsCollection = mGridView.Parent.Controls;
            mGridView.Parent.BackColorChanged += OnGridViewParentBackColorChanged;
            AdoptParent();
         }
      }

      /// <summary>
      /// Example: a grid at child index 2 is removed, the panel is added at the end and moved back
      /// to index 2, so docking and z-order among siblings stay as before; the grid then fills the
      /// panel.
      /// </summary>
      private void AdoptParent()
      {
         mContainerPanel.Location = mGridView.Location;
         mContainerPanel.Size = mGridView.Size;
         mContainerPanel.BackColor = mGridView.Parent.BackColor;
         mContainerPanel.Anchor = mGridView.Anchor;
         mContainerPanel.Dock = mGridView.Dock;
         int gridViewIndex = mParentControlsCollection.IndexOf(mGridView);
         mParentControlsCollection.RemoveAt(gridViewIndex);
         mParentControlsCollection.Add(mContainerPanel);
         mParentControlsCollection.SetChildIndex(mContainerPanel, gridViewIndex);

         mGridView.Dock = DockStyle.Fill;
         mContainerPanel.Controls.Add(mGridView);
         if (mFilterVisible)
         {
            ShowFilter();
         }
      }

      private void ShowFilter()
      {
         if (mContainerPanel != null)
         {
            mContainerPanel.Controls.Add(mFilter);
            mFilter.BackColor = mContainerPanel.BackColor;
            // Sending the filter to the back makes WinForms dock it first, so it claims the top
            // strip before the Fill-docked grid takes the remaining space.
            mFilter.SendToBack();
            if (mGridView != null)
            {
               // Assigning the filter makes the control push the current text and fields to it at
               // once.
               mFilter.StringPropertyFilter = mStringPropertyFilter;
            }
         }
      }

      private void HideFilter()
      {
         if (mContainerPanel != null)
         {
            // Detaching first means the removed control stops forwarding text and column changes
            // to the string filter.
            mFilter.StringPropertyFilter = null;
            mContainerPanel.Controls.Remove(mFilter);
         }
      }
   }
}
