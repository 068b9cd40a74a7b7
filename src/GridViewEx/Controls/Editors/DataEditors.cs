/*
 * Defines two editor contracts that wrap a Windows Forms control. Data goes in through SetData,
 * comes out through GetData, and DataChanged signals edits. The generic form types the data as T,
 * while the non-generic one passes object and reports the type through DataType.
 */
namespace EvteTo.CustomControls.GridViewEx.Controls.Editors
{
    using System;
    using System.Windows.Forms;

    public delegate void DataChangedEventHandler();

    public interface IDataEditor
    {
        event DataChangedEventHandler DataChanged;

        Type DataType { get; }

        Control Control { get; }

        bool Readonly { get; set; }

        void SetData(object data);

        object GetData();
    }

    public interface IGenericDataEditor<T>
    {
        event DataChangedEventHandler DataChanged;

        Control Control { get; }

        bool Readonly { get; set; }

        void SetData(T data);

        T GetData();
    }
}
