#region Using Directives
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
#endregion

namespace EvteTo.CustomControls
{
    /// <summary>
    /// Column header for the extended list view control.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    [System.ComponentModel.TypeConverter(typeof(ColumnHeaderExConverter))]
    public class ColumnHeaderEx : ColumnHeader
    {
   
        #region Member Variables
        // Column behavior
        private bool m_canSort = true;
        private bool m_canResize = true;
        private bool m_canDrag = true;
        private bool m_canShowHide = true;
        private bool m_canEdit;
        private bool m_allowDuplicateText = true;
        private bool m_hidden;

        // Column appearance
        private bool m_antiAliasedText;
        private string m_textEx = "";
        private Bitmap m_columnImage;
        private Bitmap m_columnImageEx;
        private ImageList m_columnImageList;
        private ImageList m_columnImageListEx;
        private int m_columnImageCount = 1;
        private int m_columnImageCountEx = 1;
        private ColumnStyle m_columnStyle = ColumnStyle.Text;
        private Color m_transparentColor = Color.Empty;
        private int m_imageOffset = 4;
        private HeaderDrawStyle m_columnDrawStyle;
        private Font m_font;
        private bool m_custom;
        private bool m_canDisposeFont=true;

         // Header appearance
        private Bitmap m_headerImage;
        private ImageList m_hdrColumnImageList;
        private int m_hdrImageIndex = 0;
        private int m_hdrColumnImageCount = 1;

         // Editing
        private bool m_validateValue;

        // Grid Behavior
        private bool m_disabled;
        private bool m_integralHeight;
        private bool m_linkLabel;
        private Color m_linkColor = Color.Blue;

        // TreeStyle
        private bool m_canCollapseExpand;
        private Bitmap m_collapseExpandImage;
        private ImageList m_collapseExpandImageList;
        private int m_collapseExpandImageCount = 2;
        private Color m_collapseExpandTransparentColor = Color.Empty;
        private bool m_hasMultiLineText;

        // Checkbox and RadioButton support
        private bool m_hasCheckBox;
        private Bitmap m_checkBoxImage;
        private ImageList m_checkBoxImageList;
        private int m_checkBoxImageCount = 5;
        private Color m_checkBoxTransparentColor = Color.Empty;
        private CheckBoxState m_checkBoxState;
        private bool m_hasRadioButton;
        private Bitmap m_radioButtonImage;
        private ImageList m_radioButtonImageList;
        private int m_radioButtonImageCount = 6;
        private Color m_radioButtonTransparentColor = Color.Empty;

        // Others
        private TextBoxType m_textBoxType;
        private bool m_canEditMultiSelect;
        private bool m_textWrap;
        private LinkBehavior m_linkBehavior = LinkBehavior.NeverUnderline;
        private string m_toolTip;
        private ObjectEx m_tagEx;
        private bool m_selected;
        private SortOrder m_sortOrder;
        private int m_widthEx;
        private List<int> m_selectedListViewItemIndices;
        #endregion

        #region Initialization
        /// <summary>
        /// Initializes a new instance of the ColumnHeaderEx class
        /// </summary>
        public ColumnHeaderEx()
        {
            // Each column creates and owns its own font. It is disposed with the column unless
            // CanDisposeFont is false.
            m_font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
        }

        protected override void Dispose(bool disposing)
        {
            // The font is released only on an explicit Dispose, and only if this column owns it.
            // Set CanDisposeFont to false when a font is shared with other controls.
            if(disposing && m_canDisposeFont)
            {
                DisposeFont();
            }

            // The image lists are always built by the column itself from its strips and images.
            if(disposing)
            {
                foreach(ImageList imageList in new ImageList[] { m_columnImageList, m_columnImageListEx, m_hdrColumnImageList, m_collapseExpandImageList, m_checkBoxImageList, m_radioButtonImageList })
                {
                    if(imageList != null)
                    {
                        imageList.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Disposes the font associated with this column
        /// </summary>
        public void DisposeFont() 
        {
            // The field is nulled after disposal so repeated calls do nothing. Font returns null
            // from then on.
            if(m_font != null)
            {
                m_font.Dispose();
                m_font = null;
            }
        }


        /// <summary>
        /// Sets the font to use for this column. The preexisting font is disposed only if the column
        /// may dispose its font (CanDisposeFont)
        /// </summary>
        /// <param name="font">The font to set.</param>
        public void SetFont(Font font)
        {
            // A previous font the column owns is disposed, as its own Dispose would. If the new font
            // is shared, CanDisposeFont should be false so neither this nor Dispose releases it.
            if(m_canDisposeFont && m_font != null && m_font != font)
            {
                m_font.Dispose();
            }
            m_font = font;
        }
        #endregion

        #region Properties (Also more code below the Public Methods)
        /// <summary>
        /// Gets/Sets a value indicating if this column can be sorted
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Allow column sort.")]
        public bool CanSort
        {
            get { return m_canSort; }
            set
            {
                m_canSort = value;
                // Inside a tree style column, sorting stays allowed unless TextWrap or
                // IntegralHeight is on. Any other column takes the value unchanged.
                if (m_canSort && m_canCollapseExpand)
                {
                    // Cannot sort columns that have Tree Type support
                    if (m_textWrap || m_integralHeight)
                    {
                        m_canSort = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets/Sets a value indicating if this column can be resized
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Allow column resize.")]
        public bool CanResize
        {
            get { return m_canResize; }
            set { m_canResize = value; }
        }

        /// <summary>
        /// Gets/Sets a value indicating if this column can be dragged/reordered
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Allow column drag.")]
        public bool CanDrag
        {
            get { return m_canDrag; }
            set 
            { 
                m_canDrag = value; 
                // A tree style column always refuses dragging, whatever value is assigned.
                if(m_canDrag && m_canCollapseExpand)
                {
                    // Cannot drag columns the have Tree Type support
                    m_canDrag = false;
                }
            }
        }

        /// <summary>
        /// Gets/Sets a value that indicates if a column can be shown/hidden.
        /// If false, the column won't be shown even if the Hide property is set
        /// to true or the Width is greater than zero.
        /// Default is true.
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Allow for showing/hiding column. If false, " +
            "the column won't be shown even if the Hide property is set to true or the " +
            "Width is greater than zero. Default is true.")]
        public bool CanShowHide
        {
            get { return m_canShowHide; }
            set { m_canShowHide = value; }
        }

        /// <summary>
        /// Is this column is in-line edit
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Allow column in-line edit.")]
        public bool CanEdit
        {
            get { return m_canEdit; }
            set { m_canEdit = value; }
        }

        /// <summary>
        /// Hidden column
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Hidden column.")]
        public bool Hidden
        {
            get { return m_hidden; }
            set
            {
                // The width is kept in WidthEx on hiding, so showing the column restores it.
                if (value && this.Width > 0)
                {
                    m_widthEx = this.Width;
                }
                m_hidden = value;
            }
        }

        /// <summary>
        /// Gets/Sets the sorting order to use for this column
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Column Sorting Order.")]
        public SortOrder SortOrder
        {
            get { return m_sortOrder; }
            set { m_sortOrder = value;}
        }

        /// <summary>
        /// AntiAliasedText
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("AntiAliased Text.")]
        public bool AntiAliasedText
        {
            get { return m_antiAliasedText; }
            set { m_antiAliasedText = value; }
        }

        /// <summary>
        /// Custom column
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Custom Column.")]
        public bool Custom
        {
            get { return m_custom; }
            set { m_custom = value; }
        }

        /// <summary>
        /// Allow duplicate text in edit mode.
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Allow Duplicate Text In Edit Mode.")]
        public bool AllowDuplicateText
        {
            get { return m_allowDuplicateText; }
            set { m_allowDuplicateText = value; }
        }

        /// <summary>
        /// Flag for editable column if data value should be validated
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Validate Value.")]
        public bool ValidateValue
        {
            get { return m_validateValue; }
            set { m_validateValue = value; }
        }

        /// <summary>
        /// Grid Disabled
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Disabled.")]
        public bool Disabled
        {
            get { return m_disabled; }
            set { m_disabled = value; }
        }

        /// <summary>
        /// Integral height
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Integral Height.")]
        public bool IntegralHeight
        {
            get { return m_integralHeight; }
            set { m_integralHeight = value; }
        }

        /// <summary>
        /// Link label. Not used anymore.
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Link Label. Not used anymore")]
        public bool LinkLabel
        {
            get { return m_linkLabel; }
            set { m_linkLabel = value; }
        }

        #region Column styles: Tree Style Columns
        /// <summary>
        /// Gets/Sets a value indicating if this column can collapse/expand
        /// rows beneath it. This is internally called "Tree Type" support.
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Can Collapse/Expand - Tree Style Column.")]
        public bool CanCollapseExpand
        {
            get { return m_canCollapseExpand; }
            set 
            {
                // The field is stored before CanDrag and CanSort are called, because both setters
                // read m_canCollapseExpand to decide whether to refuse the value.
                m_canCollapseExpand = value;
                if (m_canCollapseExpand)
                {
                    // You shouldn't be able to drag or sort a column that is a treestyle column
                    // Sorting can be enabled again when the TextWrap and IntegalHeight properties
                    // are set to false, since a treestyle column can't have either of these.
                    CanDrag = false;
                    // Sorting is turned off only when wrapping or integral height is already on.
                    // Otherwise the existing sort setting is kept.
                    if (m_textWrap || m_integralHeight)
                    {
                        CanSort = false;
                    }

                    // Count and transparent color are set before the image. The
                    // CollapseExpandImage setter applies the transparent color at assignment, so
                    // White must already be in place.
                    CollapseExpandImageCount = 2;
                    CollapseExpandTransparentColor = Color.White;
                    CollapseExpandImage = (Bitmap)EvteTo.CustomControls.Localization.Resource.GetImage("collapseexpand");
                }
                else
                {
                    // Turning the feature off clears only the bitmap. Any image list built earlier
                    // stays cached.
                    m_collapseExpandImage = null;
                }
            }
        }

        /// <summary>
        /// Does this column have multiline text.
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("If true, will allow for multiline inline editing. Default is " +
            "false.")]
        public bool HasMultiLineText
        {
            get { return m_hasMultiLineText; }
            set { m_hasMultiLineText = value; }
        }
        #endregion

        #region Column style: Checkbox
        /// <summary>
        /// Column with checkboxes
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Has CheckBox - Tree Style Column.")]
        public bool HasCheckBox
        {
            get { return m_hasCheckBox; }
            set 
            {
                m_hasCheckBox = value;
                if (m_hasCheckBox)
                {
                    // The count and the White transparent color come before the image, because the
                    // CheckBoxImage setter makes the bitmap transparent at assignment.
                    CheckBoxImageCount = 5;
                    CheckBoxTransparentColor = Color.White;
                    CheckBoxImage = (Bitmap)EvteTo.CustomControls.Localization.Resource.GetImage("checkboxes");
                }
                else
                {
                    // Only the bitmap is cleared; a checkbox image list built earlier is kept.
                    m_checkBoxImage = null;
                }
            }
        }

        /// <summary>
        /// Column with radio buttons
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Has RadioButton - Tree Style Column.")]
        public bool HasRadioButton
        {
            get { return m_hasRadioButton; }
            set
            {
                m_hasRadioButton = value;
                if (m_hasRadioButton)
                {
                    // The count and the White transparent color come before the image, because the
                    // RadioButtonImage setter makes the bitmap transparent at assignment.
                    RadioButtonImageCount = 6;
                    RadioButtonTransparentColor = Color.White;
                    RadioButtonImage = (Bitmap)EvteTo.CustomControls.Localization.Resource.GetImage("radiobutton");
                }
                else
                {
                    // Only the bitmap is cleared; a radio button image list built earlier is kept.
                    m_radioButtonImage = null;
                }
            }
        }
        #endregion


        /// <summary>
        /// Gets/Sets a value indicating if this column can be edited for multiple items
        /// at a time.
        /// If true, applies the edit changes to all the selected subitems in the list. 
        /// Default is false. 
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("If true, applies the edit changes to all the selected subitems in the list. " +
            "Default is false.")]
        public bool CanEditMultiSelect
        {
            get { return m_canEditMultiSelect; }
            set { m_canEditMultiSelect = value; }
        }

        /// <summary>
        /// Gets/Sets a value indicating if text is wrapped when there is not enough
        /// room to show the entire text.
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("If set to true, text is wrapped - when not enough room to show the entire text . Default is " +
            "false.")]
        public bool TextWrap
        {
            get { return m_textWrap; }
            set { m_textWrap = value; }
        }

        /// <summary>
        /// Gets/Sets a value indicating if this column has been selected
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("If set to true, the whole column will be selected. Should not be set " +
            "at design time or by the caller - the list view will set this when user does a Ctrl+Click on the column header. Default is " +
            "false.")]
        public bool Selected
        {
            get { return m_selected; }
            set { m_selected = value; }
        }

        /// <summary>
        /// Gets/Sets a flag indicating if the font of this column should be disposed of when the column is disposed of.
        /// </summary>                     
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("If set to false, the font associated with this column will not be disposed. Default is " +
            "true.")]
        public bool CanDisposeFont
        {
            get { return m_canDisposeFont; }
            set { m_canDisposeFont = value; }
        }
        #endregion

        #region Methods and Properties
        /// <summary>
        /// Gets the image list containing all the header images for this column
        /// </summary>
        /// <returns>ImageList</returns>
        public ImageList GetHdrColumnImageList()
        {
            if(m_hdrColumnImageList == null)
            {
                CreateHdrColumnImageList();
            }
    
            return m_hdrColumnImageList;
        }

        /// <summary>
        /// Gets the image list containing all the images for this column
        /// </summary>
        /// <returns>ImageList</returns>
        public ImageList GetColumnImageList()
        {
            // The list is built once, on first request, from the current strip and count. After
            // that the cached list is returned as is, and it stays null while no ColumnImage has
            // been set.
            if(m_columnImage != null && m_columnImageList == null)
            {
                m_columnImageList = new ImageList();
                // Each frame's width is the strip width divided by the frame count, so a
                // 80-pixel-wide strip with ColumnImageCount 5 gives five 16-pixel images. The
                // count setter clamps to at least 1, so this division never sees zero.
                m_columnImageList.ImageSize = new Size(m_columnImage.Width/m_columnImageCount, m_columnImage.Height); 
                // The bit count of the bitmap's pixel format is cast straight to ColorDepth, which
                // relies on the enum values matching bit counts (32 bits gives Depth32Bit). A
                // format whose size has no matching member would yield an undefined ColorDepth.
                m_columnImageList.ColorDepth = (ColorDepth)Image.GetPixelFormatSize(m_columnImage.PixelFormat); 
                m_columnImageList.TransparentColor = m_transparentColor; 
                m_columnImageList.Images.AddStrip(m_columnImage);
            }
    
            return m_columnImageList;
        }

        /// <summary>
        /// Gets the image list containing all the images for this column
        /// </summary>
        /// <returns>ImageList</returns>
        public ImageList GetColumnImageListEx()
        {
            // This works like GetColumnImageList but uses the extended strip and
            // ColumnImageCountEx. It shares the main TransparentColor.
            if(m_columnImageEx != null && m_columnImageListEx == null)
            {
                m_columnImageListEx = new ImageList();
                m_columnImageListEx.ImageSize = new Size(m_columnImageEx.Width/m_columnImageCountEx, m_columnImageEx.Height); 
                m_columnImageListEx.ColorDepth = (ColorDepth)Image.GetPixelFormatSize(m_columnImageEx.PixelFormat); 
                m_columnImageListEx.TransparentColor = m_transparentColor; 
                m_columnImageListEx.Images.AddStrip(m_columnImageEx);
            }
    
            return m_columnImageListEx;
        }

        /// <summary>
        /// Gets the image list containing all the images for this column
        /// </summary>
        /// <returns>ImageList</returns>
        public ImageList GetCollapseExpandImageList()
        {
            if(m_collapseExpandImage != null && m_collapseExpandImageList == null)
            {
                m_collapseExpandImageList = new ImageList();
                // The default count of 2 splits the strip into two equal halves. The
                // CollapseExpandImageCount setter never lets the divisor fall below 1.
                m_collapseExpandImageList.ImageSize = new Size(m_collapseExpandImage.Width/m_collapseExpandImageCount, m_collapseExpandImage.Height); 
                m_collapseExpandImageList.ColorDepth = (ColorDepth)Image.GetPixelFormatSize(m_collapseExpandImage.PixelFormat); 
                m_collapseExpandImageList.TransparentColor = m_collapseExpandTransparentColor; 
                m_collapseExpandImageList.Images.AddStrip(m_collapseExpandImage);
            }
    
            return m_collapseExpandImageList;
        }

        /// <summary>
        /// Gets the image list containing all the checkbox images for this column
        /// </summary>
        /// <returns>ImageList</returns>
        public ImageList GetCheckBoxImageList()
        {
            if(m_checkBoxImage != null && m_checkBoxImageList == null)
            {
                m_checkBoxImageList = new ImageList();
                // The default count of 5 splits the checkbox strip into five equal frames.
                m_checkBoxImageList.ImageSize = new Size(m_checkBoxImage.Width/m_checkBoxImageCount, m_checkBoxImage.Height); 
                m_checkBoxImageList.ColorDepth = (ColorDepth)Image.GetPixelFormatSize(m_checkBoxImage.PixelFormat); 
                m_checkBoxImageList.TransparentColor = m_checkBoxTransparentColor; 
                m_checkBoxImageList.Images.AddStrip(m_checkBoxImage);
            }
    
            return m_checkBoxImageList;
        }

        /// <summary>
        /// Gets the image list containing all the RadioButton images for this column
        /// </summary>
        /// <returns>ImageList</returns>
        public ImageList GetRadioButtonImageList()
        {
            if(m_radioButtonImage != null && m_radioButtonImageList == null)
            {
                m_radioButtonImageList = new ImageList();
                // The default count of 6 splits the radio button strip into six equal frames.
                m_radioButtonImageList.ImageSize = new Size(m_radioButtonImage.Width/m_radioButtonImageCount, m_radioButtonImage.Height); 
                m_radioButtonImageList.ColorDepth = (ColorDepth)Image.GetPixelFormatSize(m_radioButtonImage.PixelFormat); 
                m_radioButtonImageList.TransparentColor = m_radioButtonTransparentColor; 
                m_radioButtonImageList.Images.AddStrip(m_radioButtonImage);
            }

            return m_radioButtonImageList;
        }

        /// <summary>
        /// Creates an image list containing all the header images for this column 
        /// </summary>
        private void CreateHdrColumnImageList()
        {
            // This does nothing once a header list exists or while no header image is set. Callers
            // therefore cannot rebuild the list by calling it again.
            if(m_headerImage != null && m_hdrColumnImageList == null)
            {
                // Checkbox expects 3 images
                if (this.ColumnStyle == ColumnStyle.Checkbox)
                {
                    m_hdrColumnImageCount = 3;
                }

                m_hdrColumnImageList = new ImageList();
                // For example, a 48-pixel header strip with 3 frames gives 16-pixel header images.
                m_hdrColumnImageList.ImageSize = new Size(m_headerImage.Width/m_hdrColumnImageCount, m_headerImage.Height); 
                m_hdrColumnImageList.ColorDepth = (ColorDepth)Image.GetPixelFormatSize(m_headerImage.PixelFormat); 
                m_hdrColumnImageList.TransparentColor = m_transparentColor; 
                m_hdrColumnImageList.Images.AddStrip(m_headerImage);
            }
        }

        /// <summary>
        /// Add an image to the columnimagelist.
        /// </summary>
        /// <param name="image"></param>
        public void AddColumnImage(Image image)
        {
            // The first image added fixes the list's image size and color depth. Later images are
            // scaled to that size by the ImageList.
            if(m_columnImageList == null)
            {
                m_columnImageList = new ImageList();
                m_columnImageList.ImageSize = new Size(image.Width, image.Height); 
                m_columnImageList.ColorDepth = (ColorDepth)Image.GetPixelFormatSize(image.PixelFormat); 
                m_columnImageList.TransparentColor = m_transparentColor; 
                // The first image is also recorded as ColumnImage. GetColumnImageList then sees a
                // non-null list and returns it instead of rebuilding from a strip. The cast throws
                // InvalidCastException if the image is not a Bitmap.
                m_columnImage = (Bitmap)image;
            }
    
            m_columnImageList.Images.Add(image);
            // The frame count follows the number of images added, so after three calls
            // ColumnImageCount is 3.
            ColumnImageCount = m_columnImageList.Images.Count;
        }

        /// <summary>
        /// Add an image to the columnimagelistex.
        /// </summary>
        /// <param name="image"></param>
        public void AddColumnImageEx(Image image)
        {
            // The extended list works like AddColumnImage: the first image sets size and depth and
            // becomes ColumnImageEx.
            if(m_columnImageListEx == null)
            {
                m_columnImageListEx = new ImageList();
                m_columnImageListEx.ImageSize = new Size(image.Width, image.Height); 
                m_columnImageListEx.ColorDepth = (ColorDepth)Image.GetPixelFormatSize(image.PixelFormat); 
                m_columnImageListEx.TransparentColor = m_transparentColor; 
                m_columnImageEx = (Bitmap)image;
            }
    
            m_columnImageListEx.Images.Add(image);
            ColumnImageCountEx = m_columnImageListEx.Images.Count;
        }

        /// <summary>
        /// Add an image to the collapseexpand imagelist.
        /// </summary>
        /// <param name="image"></param>
        public void AddCollapseExpandImage(Image image)
        {
            // The first image sets size, depth and CollapseExpandImage, and the count then tracks
            // the number of images in the list.
            if(m_collapseExpandImageList == null)
            {
                m_collapseExpandImageList = new ImageList();
                m_collapseExpandImageList.ImageSize = new Size(image.Width, image.Height); 
                m_collapseExpandImageList.ColorDepth = (ColorDepth)Image.GetPixelFormatSize(image.PixelFormat); 
                m_collapseExpandImageList.TransparentColor = m_collapseExpandTransparentColor; 
                m_collapseExpandImage = (Bitmap)image;
            }
    
            m_collapseExpandImageList.Images.Add(image);
            CollapseExpandImageCount = m_collapseExpandImageList.Images.Count;
        }

        /// <summary>
        /// Add an image to the checkbox imagelist.
        /// </summary>
        /// <param name="image"></param>
        public void AddCheckBoxImage(Image image)
        {
            // The first image sets size, depth and CheckBoxImage, and CheckBoxImageCount then
            // tracks the number of images in the list.
            if(m_checkBoxImageList == null)
            {
                m_checkBoxImageList = new ImageList();
                m_checkBoxImageList.ImageSize = new Size(image.Width, image.Height); 
                m_checkBoxImageList.ColorDepth = (ColorDepth)Image.GetPixelFormatSize(image.PixelFormat); 
                m_checkBoxImageList.TransparentColor = m_checkBoxTransparentColor; 
                m_checkBoxImage = (Bitmap)image;
            }
    
            m_checkBoxImageList.Images.Add(image);
            CheckBoxImageCount = m_checkBoxImageList.Images.Count;
        }

        /// <summary>
        /// Add an image to the radiobutton imagelist.
        /// </summary>
        /// <param name="image"></param>
        public void AddRadioButtonImage(Image image)
        {
            // The first image sets size, depth and RadioButtonImage, and RadioButtonImageCount
            // then tracks the number of images in the list.
            if(m_radioButtonImageList == null)
            {
                m_radioButtonImageList = new ImageList();
                m_radioButtonImageList.ImageSize = new Size(image.Width, image.Height); 
                m_radioButtonImageList.ColorDepth = (ColorDepth)Image.GetPixelFormatSize(image.PixelFormat); 
                m_radioButtonImageList.TransparentColor = m_radioButtonTransparentColor; 
                m_radioButtonImage = (Bitmap)image;
            }
    
            m_radioButtonImageList.Images.Add(image);
            RadioButtonImageCount = m_radioButtonImageList.Images.Count;
        }
        #endregion

        #region New Properties
        /// <summary>
        /// Extended Width.
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Extended Width.")]
        public int WidthEx
        {
            get 
            { 
                // Zero means "not set". The first read falls back to the base Width and caches it,
                // so later changes to Width do not show up here.
                if(m_widthEx == 0)
                {
                    m_widthEx = this.Width;
                }

                return m_widthEx; 
            }
            set 
            { 
                // Values of zero or less are ignored, so once set, WidthEx cannot be reset to
                // follow Width again.
                if(value > 0)
                {
                    m_widthEx = value;
                }
            }

        }
        #endregion

        #region Properties
        /// <summary>
        /// Image offset.
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Image Offset.")]
        public int ImageOffset
        {
            get { return m_imageOffset; }
            set { m_imageOffset = value; }
        }

        /// <summary>
        /// Header Image Index.
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Header Image Index.")]
        public int HdrImageIndex
        {
            get { return m_hdrImageIndex; }
            set { m_hdrImageIndex = value; }
        }

        /// <summary>
        /// Text Ex. 
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Text Extend. Used in a label style column that is displayed vertically" +
            " as a label for all columns - first column only.")]
        public string TextEx
        {
            get { return m_textEx; }
            set { m_textEx = value; }
        }

         /// <summary>
        /// Column styles
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Column styles.")]
        public ColumnStyle ColumnStyle
        {
            get { return m_columnStyle; }
            set 
            { 
                // Other styles only store the value. Checkbox also applies a fixed 22-pixel,
                // non-resizable layout with the built-in strips.
                m_columnStyle = value;
                // Checkbox - Some predefined properties
                if (m_columnStyle == ColumnStyle.Checkbox)
                {
                    this.Width = 22;
                    this.WidthEx =  22;
                    this.CanResize = false;
                    this.ColumnImageCount = 5;
                    // TransparentColor must precede ColumnImage so the new strip is made
                    // transparent with White when it is assigned.
                    this.TransparentColor = Color.White;
                    this.ColumnImage = (Bitmap)EvteTo.CustomControls.Localization.Resource.GetImage("checkboxes");
                    // The field is set directly to 3 before HeaderImage is assigned. The
                    // HeaderImage setter builds the header list right away, and the frame width
                    // depends on this count.
                    m_hdrColumnImageCount = 3;
                    this.HeaderImage = (Bitmap)EvteTo.CustomControls.Localization.Resource.GetImage("checkboxeshdr");
                }
            }
        }

        /// <summary>
        /// Draw style
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Column draw styles.")]
        public HeaderDrawStyle ColumnDrawStyle
        {
            get { return m_columnDrawStyle; }
            set { m_columnDrawStyle = value; }
        }

        /// <summary>
        /// Font
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Font.")]
        public Font Font
        {
            get { return m_font; }
        } 

       /// <summary>
        /// Image to use for the header of this column
        /// </summary>
        /// <remarks>The transparency of this image will be set based on the TransparentColor property</remarks>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Header Image.")]
        public Bitmap HeaderImage
        {
            get { return m_headerImage; }
            set 
            { 
                // A null value is ignored, so the header image cannot be cleared through this
                // property.
                if(value != null)
                {
                    m_headerImage = value; 
                    // MakeTransparent changes the bitmap object itself, so any other holder of the
                    // same bitmap sees the change too.
                    m_headerImage.MakeTransparent(m_transparentColor); 
                    // The list is built only if none exists yet. Assigning a second header image
                    // does not rebuild a list built from the first one.
                    CreateHdrColumnImageList();
                }
            }
        }

        /// <summary>
        /// Image to use for the column
        /// </summary>
        /// <remarks>The transparency of this image will be set based on the TransparentColor property</remarks>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Column Image.")]
        public Bitmap ColumnImage
        {
            get { return m_columnImage; }
            set 
            { 
                // A null value is ignored. The bitmap passed in is made transparent in place.
                if(value != null)
                {
                    m_columnImage = value; 
                    m_columnImage.MakeTransparent(m_transparentColor); 
                }
            }
        }

        /// <summary>
        /// Image to use for the column Extend
        /// </summary>
        /// <remarks>The transparency of this image will be set based on the TransparentColor property</remarks>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Column Image Extend.")]
        public Bitmap ColumnImageEx
        {
            get { return m_columnImageEx; }
            set 
            { 
                if(value != null)
                {
                    m_columnImageEx = value; 
                    m_columnImageEx.MakeTransparent(m_transparentColor); 
                }
            }
        }

        /// <summary>
        /// CollapseExpand Image
        /// </summary>
        /// <remarks>The transparency of this image will be set based on the CollapseExpandTransparentColor property</remarks>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Collapse/Expand Image.")]
        public Bitmap CollapseExpandImage
        {
            get { return m_collapseExpandImage; }
            set 
            { 
                // A null value is ignored. The CanCollapseExpand setter clears the field directly
                // instead.
                if(value != null)
                {
                    m_collapseExpandImage = value; 
                    m_collapseExpandImage.MakeTransparent(m_collapseExpandTransparentColor); 
                }
            }
        }

        /// <summary>
        /// CheckBox Image
        /// </summary>
        /// <remarks>The transparency of this image will be set based on the CheckBoxTransparentColor property</remarks>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("CheckBox Image.")]
        public Bitmap CheckBoxImage
        {
            get { return m_checkBoxImage; }
            set 
            { 
                if(value != null)
                {
                    m_checkBoxImage = value; 
                    m_checkBoxImage.MakeTransparent(m_checkBoxTransparentColor); 
                }
            }
        }

        /// <summary>
        /// RadioButton Image
        /// </summary>
        /// <remarks>The transparency of this image will be set based on the RadioButtonTransparentColor property</remarks>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("RadioButton Image.")]
        public Bitmap RadioButtonImage
        {
            get { return m_radioButtonImage; }
            set 
            { 
                if(value != null)
                {
                    m_radioButtonImage = value; 
                    m_radioButtonImage.MakeTransparent(m_radioButtonTransparentColor); 
                }
            }
        }

        /// <summary>
        /// Transparent color
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Transparent Color.")]
        public Color TransparentColor
        {
            get { return m_transparentColor; }
            set 
            { 
                // Only the header, column and extended images follow this color. The
                // collapse/expand, checkbox and radio button images each have their own
                // transparent color.
                m_transparentColor = value;
                
                // Keep other images in sync
                if (m_headerImage != null)
                {
                    m_headerImage.MakeTransparent(m_transparentColor);
                }
                if (m_columnImage != null)
                {
                    m_columnImage.MakeTransparent(m_transparentColor);
                }
                if (m_columnImageEx != null)
                {
                    m_columnImageEx.MakeTransparent(m_transparentColor);
                }
            }
        }

        /// <summary>
        /// Collapse/Expand Transparent color
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Collapse/Expand Transparent Color.")]
        public Color CollapseExpandTransparentColor
        {
            get { return m_collapseExpandTransparentColor; }
            set 
            { 
                m_collapseExpandTransparentColor = value;
                if (m_collapseExpandImage != null)
                {
                    m_collapseExpandImage.MakeTransparent(m_collapseExpandTransparentColor);
                }
            }
        }

        /// <summary>
        /// CheckBox Transparent color
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("CheckBox Transparent Color.")]
        public Color CheckBoxTransparentColor
        {
            get { return m_checkBoxTransparentColor; }
            set 
            { 
                m_checkBoxTransparentColor = value;
                if (m_checkBoxImage != null)
                {
                    m_checkBoxImage.MakeTransparent(m_checkBoxTransparentColor);
                }
            }
        }

        /// <summary>
        /// RadioButton Transparent color
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("RadioButton Transparent Color.")]
        public Color RadioButtonTransparentColor
        {
            get { return m_radioButtonTransparentColor; }
            set 
            { 
                m_radioButtonTransparentColor = value;
                if (m_radioButtonImage != null)
                {
                    m_radioButtonImage.MakeTransparent(m_radioButtonTransparentColor);
                }
            }
        }

        /// <summary>
        /// Link color
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Link Color.")]
        public Color LinkColor
        {
            get { return m_linkColor; }
            set { m_linkColor = value; }
        }

        /// <summary>
        /// Number of Header Column Icons in the image list 
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Header Column Icon Count In Strip.")]
        public int HdrColumnImageCount
        {
            get { return m_hdrColumnImageCount; }
            set 
            { 
                // Checkbox style always forces 3 frames: unchecked, checked, tri-state. Any
                // other value below 1 is raised to 1 so the width division stays valid.
                m_hdrColumnImageCount = value;
                if (this.ColumnStyle == ColumnStyle.Checkbox)
                {
                    m_hdrColumnImageCount = 3;
                }

                if(m_hdrColumnImageCount < 1)
                {
                    m_hdrColumnImageCount = 1;
                }
                // This builds the header list only if none exists yet and a header image is set.
                CreateHdrColumnImageList();
            }
        }
  
        /// <summary>
        /// Number of Column Icons in the image list 
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Column Icon Count In Strip.")]
        public int ColumnImageCount
        {
            get { return m_columnImageCount; }
            set 
            { 
                m_columnImageCount = value;
                // Values of zero or less become 1, because this count is a divisor when the strip
                // is split.
                if(m_columnImageCount < 1)
                {
                    m_columnImageCount = 1;
                }
            }
        } 
        
        /// <summary>
        /// Number of Column Extend Icons in the image list
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Column Icon Count In Strip Extend.")]
        public int ColumnImageCountEx
        {
            get { return m_columnImageCountEx; }
            set 
            { 
                m_columnImageCountEx = value;
                if(m_columnImageCountEx < 1)
                {
                    m_columnImageCountEx = 1;
                }
            }
        }

        /// <summary>
        /// Number of Collapse/Expand Icons in the image list 
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Collapse/Expand Icon Count In Strip.")]
        public int CollapseExpandImageCount
        {
            get { return m_collapseExpandImageCount; }
            set 
            { 
                m_collapseExpandImageCount = value;
                if(m_collapseExpandImageCount < 1)
                {
                    m_collapseExpandImageCount = 1;
                }
            }
        }

        /// <summary>
        /// Number of CheckBox Icons in the image list 
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("CheckBox Icon Count In Strip.")]
        public int CheckBoxImageCount
        {
            get { return m_checkBoxImageCount; }
            set 
            { 
                m_checkBoxImageCount = value;
                if(m_checkBoxImageCount < 1)
                {
                    m_checkBoxImageCount = 1;
                }
            }
        }

         /// <summary>
        /// Number of RadioButton Icons in the image list 
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("RadioButton Icon Count In Strip.")]
        public int RadioButtonImageCount
        {
            get { return m_radioButtonImageCount; }
            set 
            { 
                m_radioButtonImageCount = value;
                if(m_radioButtonImageCount < 1)
                {
                    m_radioButtonImageCount = 1;
                }
            }
        }

        /// <summary>
        /// Edit type used for in-line edit text boxes.
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Edit Type.")]
        public TextBoxType TextBoxType
        {
            get { return m_textBoxType; }
            set { m_textBoxType = value; }
        }

        /// <summary>
        /// Gets/Sets the way underlining should be applied to links
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Link Behavior.")]
        public LinkBehavior LinkBehavior
        {
            get { return m_linkBehavior; }
            set { m_linkBehavior = value; }
        }

        /// <summary>
        /// Gets/Sets the checkbox state of this column. This is only applicable when the Checkbox
        /// style is True. This sets the HdrImageIndex to match the specific check state
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("CheckBox State.")]
        public CheckBoxState CheckBoxState
        {
            get { return m_checkBoxState; }
            set 
            { 
                m_checkBoxState = value;
                // The header strip has 3 frames (unchecked, checked, tri-state): a disabled state
                // shows the frame of its enabled counterpart.
                m_hdrImageIndex = m_checkBoxState == CheckBoxState.CheckedDisabled ? (int)CheckBoxState.Checked :
                    (m_checkBoxState == CheckBoxState.Disabled ? (int)CheckBoxState.UnChecked : (int)m_checkBoxState);
            } 
        }

        /// <summary>
        /// Tooltip for the column header
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Header ToolTip.")]
        public string ToolTip
        {
            get { return m_toolTip; }
            set { m_toolTip = value; }
        }

        /// <summary>
        /// User specific object
        /// </summary>
        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("User Object.")]
        public ObjectEx TagEx
        {
            get { return m_tagEx; }
            set { m_tagEx = value; }
        }
        #endregion

        #region Selected ListView Item Properties and Methods

        [System.ComponentModel.Category("Extended Properties")]
        [System.ComponentModel.Description("Selected list view item indices.")]
        public List<int> SelectedListViewItemIndices
        {
            // This returns null until the first index is added. Callers should use the Count and
            // Contains members, which treat null as empty.
            get { return m_selectedListViewItemIndices; }
        }

        [System.ComponentModel.Browsable(false)]
        public int SelectedListViewItemIndicesCount
        {
            get
            {
                // A list that was never created counts as empty.
                if (m_selectedListViewItemIndices != null)
                {
                    return m_selectedListViewItemIndices.Count;
                }
                return 0;
            }
        }
        public bool SelectedListViewItemIndicesContains(int index)
        {
            // The count check comes first so Contains is never called on a null list.
            return (this.SelectedListViewItemIndicesCount > 0 &&
                m_selectedListViewItemIndices.Contains(index));
        }
        public int AddSelectedListViewItemIndex(int index)
        {
            // The list is created lazily on the first add.
            if (m_selectedListViewItemIndices == null)
            {
                m_selectedListViewItemIndices = new List<int>();
            }
            
            // Duplicates are skipped, so each row index appears at most once. The return value is
            // the count after the call.
            if (!this.SelectedListViewItemIndicesContains(index))
            {
                m_selectedListViewItemIndices.Add(index);
            }
            
            return this.SelectedListViewItemIndicesCount;

        }
        public int RemoveSelectedListViewItemIndex(int index)
        {
            // Removing an index that is absent, or removing from a list never created, does
            // nothing.
            if (this.SelectedListViewItemIndicesContains(index))
            {
                m_selectedListViewItemIndices.Remove(index);
            }
            return this.SelectedListViewItemIndicesCount;
        }

        public int ToggleSelectedListViewItemIndex(int index)
        {
            // This flips membership of one row index and returns the resulting count.
            if (this.SelectedListViewItemIndicesContains(index))
            {
                this.RemoveSelectedListViewItemIndex(index);
            }
            else
            {
                this.AddSelectedListViewItemIndex(index);
            }

            return this.SelectedListViewItemIndicesCount;
        }
        public void ClearSelectedListViewItemIndices()
        {
            // The list instance is kept and only emptied. A list never created stays null.
            if (this.SelectedListViewItemIndicesCount > 0)
            {
                 m_selectedListViewItemIndices.Clear();
            }
        }
     

        #endregion

    }
}
