/*
 * Adapts the generic property filter control to a GridViewEx by turning grid columns into property
 * definitions. Only columns both listed through SetFilterableColumns and derived from
 * GridViewExColumnBase get a definition, built in the grid's column order from the data property
 * name, header text and header image. Definitions are rebuilt when the grid or the filterable list
 * changes or the column collection changes, while a visibility change only flips IsHidden on the
 * matching definition. Until filterable columns are supplied the list is empty and the base
 * control stays disabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using EvteTo.CustomControls.GridViewEx.Columns;

namespace EvteTo.CustomControls.GridViewEx.Controls
{
   public class GridViewExPropertyFilterControl : PropertyFilterControl
   {
      private GridViewEx mGridViewEx;
      private readonly List<System.Windows.Forms.DataGridViewColumn> mColumnsToUse;

      [DefaultValue(null)]
      public GridViewEx GridViewEx
      {
         get
         {
            return mGridViewEx;
         }
         // The old grid's handlers are removed before the new one is stored, so a replaced grid no
         // longer drives this control.
         set
         {
            if (mGridViewEx != null)
            {
               AbandonGridViewEx();
            }

            mGridViewEx = value;

            if (mGridViewEx != null)
            {
               AdoptGridViewEx();
            }
         }
      }

      public GridViewExPropertyFilterControl()
      {
         mColumnsToUse = new List<System.Windows.Forms.DataGridViewColumn>();
      }

      /// <summary>
      /// Matches by data property name and only switches matching definitions on; ones already
      /// active but not listed stay active. The definitions come from the control's own list, so
      /// SetPropertyDefinitionsActiveState finds each of them.
      /// </summary>
      public void SetActiveColumns(System.Windows.Forms.DataGridViewColumn[] columns)
      {
         List<PropertyDefinition> pds = new List<PropertyDefinition>();
         foreach (PropertyDefinition pd in PropertyDefinitions)
         {
            foreach (System.Windows.Forms.DataGridViewColumn column in columns)
            {
               if (pd.PropertyName == column.DataPropertyName)
               {
                  pds.Add(pd);
                  break;
               }
            }
         }
         SetPropertyDefinitionsActiveState(pds, true);
      }

      /// <summary>
      /// Sets the list of columns that may possibly be used for filtering.  This list does 
      /// not necessarily include all columns in the GridView.
      /// </summary>
      /// <param name="columns"></param>
      public void SetFilterableColumns(System.Windows.Forms.DataGridViewColumn[] columns)
      {
         mColumnsToUse.Clear();
         mColumnsToUse.AddRange(columns);
         UpdatePropertyDefinitions();
      }

      private void AbandonGridViewEx()
      {
         mGridViewEx.Columns.CollectionChanged -= OnColumnsCollectionChanged;
         mGridViewEx.ColumnVisibleChanged -= OnColumnVisibleChanged;
         mGridViewEx = null;
      }

      private void AdoptGridViewEx()
      {
         mGridViewEx.Columns.CollectionChanged += OnColumnsCollectionChanged;
         mGridViewEx.ColumnVisibleChanged += OnColumnVisibleChanged;
         UpdatePropertyDefinitions();
      }

      private void OnColumnsCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
      {
         UpdatePropertyDefinitions();
      }

      /// <summary>
      /// Columns with no matching definition, such as ones not marked filterable, are ignored.
      /// </summary>
      private void OnColumnVisibleChanged(System.Windows.Forms.DataGridViewColumn column)
      {
         PropertyDefinition pd = PropertyDefinitionFromColumn(column);
         if (pd != null)
         {
            pd.IsHidden = !column.Visible;
            UpdateFilter();
         }
      }
      /// <summary>
      /// Returns the first definition whose property name equals the column's data property name,
      /// or null.
      /// </summary>
      PropertyDefinition PropertyDefinitionFromColumn(System.Windows.Forms.DataGridViewColumn column)
      {
         foreach (PropertyDefinition pd in PropertyDefinitions)
            if (pd.PropertyName == column.DataPropertyName)
               return pd;

         return null;
      }

      private void UpdatePropertyDefinitions()
      {
         // Columns set before a grid is attached are kept and used when AdoptGridViewEx calls back
         // here.
         if (mGridViewEx == null)
         {
            return;
         }

         List<PropertyDefinition> pds = new List<PropertyDefinition>();
         foreach (System.Windows.Forms.DataGridViewColumn column in mGridViewEx.Columns)
         {
            if (mColumnsToUse.Contains(column))
            {
               if (column is GridViewExColumnBase)
               {
                  GridViewExColumnBase exColumn = (GridViewExColumnBase)column;
                  PropertyDefinition pd = new PropertyDefinition(exColumn.DataPropertyName, exColumn.HeaderText, exColumn.HeaderImage);
                  pd.IsHidden = !column.Visible;
                  pds.Add(pd);
               }
            }
         }
         // Assigning the whole list replaces the base control's definitions and refreshes the
         // filter once.
         PropertyDefinitions = pds;
      }

      /// <summary>
      /// Unhooks from the grid so its column events no longer reach this disposed control.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing && mGridViewEx != null)
         {
            AbandonGridViewEx();
         }
         base.Dispose(disposing);
      }
   }
}
