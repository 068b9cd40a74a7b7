/*
 * Base for the grid's columns, adding a header image, image and text positions, and sort, hide and
 * resize flags on top of DataGridViewColumn. Header positions are kept in two appearance objects
 * made in the constructor, and the header image is copied into the header cell as well. Built-in
 * resizing and sort mode are pinned to fixed values, and the mouse-handled flags are read and
 * written on the owning grid. Clone copies each added field so a copied column matches its source.
 */
using System.Windows.Forms;
using System.Drawing;
using EvteTo.CustomControls.GridViewEx.Painters;
using System.ComponentModel;

namespace EvteTo.CustomControls.GridViewEx.Columns
{
    /// <summary>
    /// Column class for grid with group support.
    /// </summary>
    public abstract class GridViewExColumnBase : DataGridViewColumn
    {
        #region Public Properties

        [ResourceDescription("GridViewExColumnBaseHeaderImageDescr")]
        [DefaultValue(null)]
        [Category("Header Appearance")]
        public Image HeaderImage
        {
            get { return this.mHeaderImage; }
            // The image is stored here and also pushed into the header cell, which must be a
            // GridViewExHeaderCellBase or the cast throws.
            set
            {
                this.mHeaderImage = value;
                ((GridViewExHeaderCellBase)this.HeaderCell).Image = value;
            }
        }

        [Category("Appearance")]
        [DefaultValue(null)]
        [ResourceDescription("GridViewExColumnBaseDefaultImageDescr")]
        public Image DefaultImage
        {
            get { return this.mDefaultImage; }
            set { this.mDefaultImage = value; }
        }

        [ResourceDescription("GridViewExColumnBaseHeaderImagePositionDescr")]
        [Category("Header Appearance")]
        [DefaultValue(PaintPosition.Left)]
        public PaintPosition HeaderImagePosition
        {
            // Reads and writes the appearance object, so the constructor must create it before
            // either position is used.
            get { return this.mHeaderImageAppearance.ImagePosition; }
            set { this.mHeaderImageAppearance.ImagePosition = value; }
        }

        [Category("Header Appearance")]
        [DefaultValue(PaintPosition.Left)]
        [ResourceDescription("GridViewExColumnBaseHeaderTextPositionDescr")]
        public PaintPosition HeaderTextPosition
        {
            get { return this.mHeaderTextAppearance.TextPosition; }
            set { this.mHeaderTextAppearance.TextPosition = value; }
        }

        /// <summary>
        /// The getter always reports False and the setter writes False whatever it is given,
        /// turning off the built-in drag resize; ResizableEx holds the separate flag.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override DataGridViewTriState Resizable
        {
            get { return DataGridViewTriState.False; }
            set { base.Resizable = DataGridViewTriState.False; }
        }

        /// <summary>
        /// Declared with new, so it only applies through this type; a caller holding a
        /// DataGridViewColumn reference reaches the base SortMode directly.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new DataGridViewColumnSortMode SortMode
        {
            get { return DataGridViewColumnSortMode.Programmatic; }
            set { base.SortMode = DataGridViewColumnSortMode.Programmatic; }
        }

        /// <summary>
        /// Sortable, AllowHide and ResizableEx start true, matching their DefaultValue attributes,
        /// so the designer writes them out only when they are turned off.
        /// </summary>
        [DefaultValue(true)]
        [Category("Behavior")]
        public virtual bool Sortable
        {
            get { return this.mSortable; }
            set { this.mSortable = value; }
        }

        [DefaultValue(true)]
        [Category("Behavior")]
        public virtual bool AllowHide
        {
            get { return this.mAllowHide; }
            set { this.mAllowHide = value; }
        }

        [ResourceDescription("GridViewExColumnBaseResizableExDescr")]
        [DefaultValue(true)]
        [Category("Behavior")]
        public virtual bool ResizableEx
        {
            get 
            {
                return mResizableEx;
            }
            set
            {
                mResizableEx = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public TextPainterAppearance HeaderTextAppearance
        {
            get { return this.mHeaderTextAppearance; }
            // The private setter serves Clone, which gives each copy its own appearance objects.
            private set { this.mHeaderTextAppearance = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ImagePainterAppearance HeaderImageAppearance
        {
            get { return this.mHeaderImageAppearance; }
            private set { this.mHeaderImageAppearance = value; }
        }

        #endregion

        #region Protected Properties

        protected GridViewEx GridViewEx
        {
            // A direct cast, so a column in some other DataGridView throws here, unlike the cells'
            // as cast that yields null.
            get { return (GridViewEx)this.DataGridView; }
        }

        protected bool MouseDownHandled
        {
            get { return this.GridViewEx.MouseDownHandled; }
            set { this.GridViewEx.MouseDownHandled = value; }
        }

        /// <summary>
        /// Named MouseClickedHandled here but backed by the grid's MouseClickHandled, the same flag
        /// the cells use.
        /// </summary>
        protected bool MouseClickedHandled
        {
            get { return this.GridViewEx.MouseClickHandled; }
            set { this.GridViewEx.MouseClickHandled = value; }
        }

        protected bool MouseUpHandled
        {
            get { return this.GridViewEx.MouseUpHandled; }
            set { this.GridViewEx.MouseUpHandled = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        protected GridViewExColumnBase()
        {
            this.mHeaderTextAppearance = new TextPainterAppearance();
            this.mHeaderImageAppearance = new ImagePainterAppearance();
            mResizableEx = true;
            mAllowHide = true;
            this.SortMode = DataGridViewColumnSortMode.Programmatic;
            // The header cell is replaced last; HeaderImage later casts it to
            // GridViewExHeaderCellBase.
            this.HeaderCell = new GridViewExHeaderCell();
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Does nothing while the column is not yet in a grid.
        /// </summary>
        protected void InvalidateGridView()
        {
            if (this.DataGridView != null)
            {
                this.DataGridView.Invalidate();
            }
        }

        #endregion

        #region Private Fields
        private bool mSortable = true;
        private Image mHeaderImage;
        private Image mDefaultImage;
        private TextPainterAppearance mHeaderTextAppearance;
        private ImagePainterAppearance mHeaderImageAppearance;
        private bool mResizableEx;
        private bool mAllowHide;
        #endregion


        #region Public Properties

        /// <summary>
        /// Stays null until set, and Clone copies it across.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public int? MaxWidth { get; set; }

        #endregion

        #region Public Methods

        public override object Clone()
        {
            // base.Clone copies only what DataGridViewColumn knows. The fields added here are
            // copied next. HeaderImage goes through its setter so the clone's header cell gets the
            // image too. The appearance objects are cloned, so the copies do not share them.
            GridViewExColumnBase clone = (GridViewExColumnBase)base.Clone();

            clone.HeaderImage = this.HeaderImage;
            clone.DefaultImage = this.DefaultImage;
            clone.ResizableEx = this.ResizableEx;
            clone.AllowHide = this.AllowHide;
            clone.HeaderTextAppearance = (TextPainterAppearance)this.mHeaderTextAppearance.Clone();
            clone.HeaderImageAppearance = (ImagePainterAppearance)this.mHeaderImageAppearance.Clone();
            clone.Sortable = this.Sortable;
            clone.MaxWidth = this.MaxWidth;

            return clone;
        }

        #endregion
    }
}
