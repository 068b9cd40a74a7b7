namespace EvteTo.CustomControls.GridViewEx.Controls.Editors
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// This class adapts data editors, that implement generic IGenericDataEditor
	/// interface to IDataEditor. This is used by the editor classes to separate
	/// the generic data stuff from the non-generic one.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class IGenericDataEditorToDataEditor<T> : IDataEditor
	{
		#region Implementation

		private IGenericDataEditor<T> mEditor;
		#endregion


		#region Events

		/// <summary>
		/// Occurs when [data changed].
		/// </summary>
		public event DataChangedEventHandler DataChanged;

		#endregion


		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="IGenericDataEditorToDataEditor&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="editor">The editor.</param>
		public IGenericDataEditorToDataEditor(IGenericDataEditor<T> editor)
		{
			if (editor == null)
			{
				throw new ArgumentNullException("editor");
			}
			mEditor = editor;
			// The subscription lasts as long as the editor does, so the editor keeps this adapter
			// alive.
			mEditor.DataChanged += new DataChangedEventHandler(Editor_DataChanged);
		}

		#endregion


		#region Event Handlers

		private void Editor_DataChanged()
		{
			if (DataChanged != null)
			{
				DataChanged();
			}
		}

		#endregion


		#region IDataEditor Members

		/// <summary>
		/// Sets the data value to the editor.
		/// </summary>
		/// <param name="data">The data.</param>
		public void SetData(object data)
		{
			if (data == null)
			{
				mEditor.SetData(default(T));
			}
			else if(data.GetType() == typeof(T))
			{
				mEditor.SetData((T)data);
			}
			else
			{
				object converted = null;
				// A nullable type takes a value of its underlying type, and an enum its number.
				Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
				try
				{
					// Only a value that cannot be cast is caught; format and overflow errors from
					// the conversion reach the caller.
					converted = type.IsEnum ? Enum.ToObject(type, data) : Convert.ChangeType(data, type);
				}
				catch (InvalidCastException)
				{
					//do nothing
				}
				catch (ArgumentException)
				{
					//a value an enum cannot take, such as its name, is dropped like a failed cast
				}

				// A failed cast leaves converted null, so the editor receives default(T) instead
				// of the value.
				if (converted == null)
				{
					mEditor.SetData(default(T));
				}
				else
				{
					mEditor.SetData((T)converted);
				}
			}
		}

		/// <summary>
		/// Gets the edited data, encapsulated by an object.
		/// </summary>
		/// <returns></returns>
		public object GetData()
		{
			// The value is boxed, so a value-type T comes back as an object holding a copy.
			return mEditor.GetData();
		}

		/// <summary>
		/// Gets the type of the cell value.
		/// </summary>
		/// <value>The type of the data.</value>
		public Type DataType
		{
			get 
			{
				return typeof(T);
			}
		}

		/// <summary>
		/// Gets the editor's underlaying <see cref="Control"/>.
		/// </summary>
		/// <value></value>
		public Control Control
		{
			get
			{
				return mEditor.Control; 
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether this <see cref="IGenericDataEditorToDataEditor&lt;T&gt;"/> is readonly.
		/// </summary>
		/// <value><c>true</c> if readonly; otherwise, <c>false</c>.</value>
		public bool Readonly
		{
			get
			{
				return mEditor.Readonly;
			}
			set
			{
				mEditor.Readonly = value;
			}
		}
	
		#endregion
	}
}
