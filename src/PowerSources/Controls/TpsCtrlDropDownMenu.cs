using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.AW.PowerSources.Controls
{
    /// <summary>
    /// Wizard menu control. Consists of a dropdown menu with items.
    /// </summary>
    public class TpsCtrlDropDownMenu : DRAVEVIO.Robotics.Tps.Windows.Forms.TpsControl
    {
        /// <summary>
        /// Items are stacked top to bottom inside this control. Collapsed, the height shows only
        /// the selected item at the top; dropped down, it shows all of them. Every entry must be a
        /// TpsCtrlDropDownMenuItem, as the casts assume.
        /// </summary>
        ArrayList	_items;
        int			_selectedIndex;

        bool		_droppedDown;

        int			_itemHeight;
        int			_listHeight;

        /// <summary>
        /// Hides the base member, so it runs only when called through this type. A disabled menu
        /// shows its selected item pressed and disabled.
        /// </summary>
        public new bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // Collapse first, because the DroppedDown setter ignores changes once the control
                // is disabled.
                if (!value && DroppedDown)
                {
                    DroppedDown = false;
                }
                TpsCtrlDropDownMenuItem selectedItem = SelectedItem;
                if (selectedItem != null)
                {
                    selectedItem.Pressed = !value;
                    selectedItem.Enabled = value;
                }
                base.Enabled = value;
            }
        }

        /// <summary>
        /// Get or Set the drop down property.
        /// </summary>
        public bool DroppedDown
        {
            get
            {
                return _droppedDown;
            }
            set
            {
                // Ignored while disabled. Opening needs at least one item; closing is always
                // allowed.
                if (this.Enabled && (_items.Count > 0 || value == false))
                {
                    _droppedDown = value;
                    if (value)
                    {
                        // E.g. three items of 30 px give a 90 px tall open list.
                        Height = _listHeight;
                        SelectedItem.Pressed = true;
                    }
                    else
                    {
                        Height = _itemHeight;
                        for (int i = 0; i < _items.Count; i++)
                        {
                            TpsCtrlDropDownMenuItem item = _items[i] as TpsCtrlDropDownMenuItem;
                            item.Pressed = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get menu items.
        /// </summary>
        /// <param name="index">Index of the item.</param>
        /// <returns>The requested menu item.</returns>
        public TpsCtrlDropDownMenuItem this[int index]
        {
            get
            {
                return (TpsCtrlDropDownMenuItem)_items[index];
            }
        }

 
        /// <summary>
        /// Get or Set the selected index.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                // Out-of-range values are ignored.
                if (value >= 0 && value < _items.Count)
                    SelectedItem = (TpsCtrlDropDownMenuItem)_items[value];
            }
        }


        /// <summary>
        /// Get or Set the selected item.
        /// </summary>
        public TpsCtrlDropDownMenuItem SelectedItem
        {
            get
            {
                if (_selectedIndex >= 0 && _selectedIndex < _items.Count)
                    return (TpsCtrlDropDownMenuItem)_items[_selectedIndex];
                return null;
            }
            set
            {
                // An item not in the list is ignored. Enabling first lets the Enabled setter clear
                // the pressed and disabled look from the old selected item. Setting it false again
                // moves that look to the new one.
                int index = _items.IndexOf(value);
                if (index < 0) return;
                bool wasDisabled = !this.Enabled;    // Remember.
                this.Enabled = true;                    // Allow manipulation.
                _selectedIndex = index;
                UpdateItemPositions();
                if (wasDisabled) this.Enabled = false;
            }
        }

		/// <summary>
		/// Constructor for the TpsCtrlDropDownMenu class.
		/// </summary>
		public TpsCtrlDropDownMenu()
		{
            _items = new ArrayList();
 
            // Index 0 even with no items; SelectedItem returns null until one is added.
            _selectedIndex = 0;
            _droppedDown = false;
		}

        /// <summary>
        /// Clears all controls from the list.
        /// </summary>
        public void Clear()
        {
            // Collapse and re-enable while the items still exist, so the selected one loses its
            // pressed and disabled look. Controls.Clear removes the item controls without
            // disposing them.
            DroppedDown = false;
            Enabled = true;
            _items.Clear();
            Controls.Clear();
            _selectedIndex = 0;
        }

        /// <summary>
        /// Adds an item to the list.
        /// </summary>
        /// <param name="item">TpsCtrlDropDownMenuItem - item to add.</param>
        public void AddItem(TpsCtrlDropDownMenuItem item)
        {
            _items.Add(item);
            item.Parent = this;
            
            // The first item sets the control size and the row height for every later item, so all
            // items are expected to be the same height. Control height is not changed here; later
            // items stay hidden until the list drops down.
            if (_items.Count == 1)
            {
                this.Size = item.Size;
                _itemHeight = this.Height;
                _listHeight = _itemHeight; 
            }
            else
            {
                _listHeight = _itemHeight * _items.Count; 
            }
            // The nth item lands n - 1 rows down, e.g. the third 30 px item at y 60.
            item.Location = new Point(0, _listHeight - _itemHeight);

            if (_selectedIndex < 0)
                _selectedIndex = 0;
        }

        /// <summary>
        /// Redraw items in list.
        /// </summary>
        private void UpdateItemPositions()
        {
            // The selected item goes to the top and the rest follow in list order. With three 30
            // px items and index 1 selected, item 1 lands at 0, item 0 at 30 and item 2 at 60.
            SelectedItem.Top = 0;
            int top = _itemHeight;
            for (int i = 0; i < _items.Count; i++)
            {
                if (i != _selectedIndex)
                {
                    ((TpsCtrlDropDownMenuItem)_items[i]).Top = top;
                    top += _itemHeight;
                }
            }

            // Re-applies the pressed and enabled look for the newly selected item.
            this.Enabled = this.Enabled; // Make sure selected and non-selected are unified.
        }

        /// <summary>
        /// An item is pressed.
        /// </summary>
        /// <param name="item">The item that was pressed.</param>
        internal void ItemIsClicked(TpsCtrlDropDownMenuItem item)
        {
            // Clicking another item selects it, toggles the list and raises Click. Clicking the
            // selected item only toggles, so a closed list opens.
            if (SelectedItem != item)
            {
                SelectedItem = item;
                DroppedDown = !_droppedDown;

                OnClick(new System.EventArgs());
            }
            else
                DroppedDown = !_droppedDown;
        }

        /// <summary>
        /// An item has lost the focus.
        /// </summary>
        /// <param name="item">The item that lost the focus.</param>
        internal void ItemHasLostFocus(TpsCtrlDropDownMenuItem item)
        {
            bool hasFocus = false;
            // Focus moving between items keeps the list open. It collapses only when none of them
            // holds focus.
            foreach (TpsCtrlDropDownMenuItem item2 in _items)
            {
                if (item2.Focused)
                {
                    hasFocus = true;
                    break;
                }
            }
            if (hasFocus)
                return;

            DroppedDown = false;
        }

        /// <summary>
        /// An item has the focus.
        /// </summary>
        /// <param name="item">The item that has the focus.</param>
        internal void ItemHasGotFocus(TpsCtrlDropDownMenuItem item)
        {
        }

        /// <summary>
        /// Overridden event receiver.  Does nothing. Used to throw away obsolete older wizard framework behavior.
        /// </summary>
        /// <param name="e">Ignored.</param>
        protected override void OnLostFocus(System.EventArgs e)
        {
        }

        /// <summary>
        /// Overridden event receiver.  Does nothing. Used to throw away obsolete older wizard framework behavior.
        /// </summary>
        /// <param name="e">Ignored.</param>
        protected override void OnGotFocus(System.EventArgs e)
        {
        }
    }

    /// <summary>
    /// Wizard menu item control. 
    /// </summary>
    public class TpsCtrlDropDownMenuItem : DRAVEVIO.Robotics.Tps.Controls.TpsCtrlPicButtonEx
    {
        /// <summary>
        /// These are the caller's background images and are never disposed here. The modified
        /// copies with text drawn on them are owned and disposed by this item.
        /// </summary>
        private System.Drawing.Image _upImage;
        private System.Drawing.Image _downImage;

        private string				 _text;

        private System.Drawing.Image _modifiedUpImage;
        private System.Drawing.Image _modifiedDownImage;

        private bool			_isPressed;
        
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                // Dispose all images.
                if (_modifiedUpImage != null) { _modifiedUpImage.Dispose(); _modifiedUpImage = null; }
                if (_modifiedDownImage != null) { _modifiedDownImage.Dispose(); _modifiedDownImage = null; }

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Get or set the menu item text.
        /// </summary>
        public string Text 
        { 
            get 
            {
                return _text;
            }
            set 
            {
                _text = value;
                CreateImages();
            }
        }
  
        /// <summary>
        /// Get or set the pressed property.
        /// </summary>
        public bool Pressed
        {
            get
            {
                return _isPressed;
            }
            set
            {
                _isPressed = value;
                if (!IsDisposed)
                {
                    UpImage = null;
                    DownImage = null;
                    // Pressed shows the down image in both states, so the item keeps looking
                    // pressed.
                    if (_isPressed)
                    {
                        UpImage = _modifiedDownImage;
                        DownImage = _modifiedDownImage;
                    }
                    else
                    {
                        UpImage = _modifiedUpImage;
                        DownImage = _modifiedDownImage;
                    }
                }
            }
        }

        /// <summary>
        /// Constructor for the TpsCtrlDropDownMenuItem class. 
        /// </summary>
        public TpsCtrlDropDownMenuItem()
        {
            _upImage = null;
            _downImage = null;
        }

        /// <summary>
        /// Constructor for the TpsCtrlDropDownMenuItem.
        /// </summary>
        /// <param name="upImage">Image - not pressed background image to use.</param>
        /// <param name="downImage">Image - pressed background image to use.</param>
        /// <param name="text">String - the text to draw on the menu image.</param>
        public TpsCtrlDropDownMenuItem(System.Drawing.Image upImage, System.Drawing.Image downImage, string text)
        {
            _upImage      = upImage;
            _downImage    = downImage;
            _isPressed    = false;
            _text		  = text;

            CreateImages();
        }

        /// <summary>
        /// Calculate the modified buttons. These have the text drawn on them.
        /// </summary>
        private void CreateImages()
        {
            // Without both background images nothing is drawn, and setting Text only stores the
            // string.
            if (_upImage == null || _downImage == null)
                return;

            // Need to create each time text is set.
            if (_modifiedUpImage != null)
                _modifiedUpImage.Dispose();

            if (_modifiedDownImage != null)
                _modifiedDownImage.Dispose();

            // Copies are made, so the caller's images stay unchanged.
            _modifiedUpImage = new Bitmap(_upImage);
            _modifiedDownImage = new Bitmap(_downImage);

            Graphics g1 = Graphics.FromImage(_modifiedUpImage);
            Graphics g2 = Graphics.FromImage(_modifiedDownImage);

            Font textFont = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font8;
            SolidBrush blackBrush = new SolidBrush(Color.Black);

            // Check how large the text will become.
            SizeF measure = g1.MeasureString(_text, textFont);

            // Reformat text in case it is too wide.
            int numRows = 1;
            // E.g. a 100 px wide image gives maxWidth 92. Text measuring 200 px needs ceil(200 /
            // 92) = 3 rows, capped at 4 and at the word count, so two words give 2 rows.
            const int margin = 8;                   //Number of pixels to leave margin for on both sides
            int maxWidth = _upImage.Width - margin;
            if (measure.Width > maxWidth)
            {
                numRows = (int)Math.Ceiling(measure.Width / maxWidth);
                if (numRows > 4)
                    numRows = 4;
                int wordCount = _text.Split(' ').Length;
                numRows = wordCount <= numRows ? wordCount : numRows;
            }
            // Rows are 13 px and the text box ends at y 72, e.g. 2 rows give a box from y 46 that
            // is 26 px tall. On the down image the box sits 3 px lower and further right, shifting
            // the text when pressed.
            g1.DrawString(_text, textFont, blackBrush,
                new RectangleF(3, 72 - numRows * 13, maxWidth, numRows * 13));
            g2.DrawString(_text, textFont, blackBrush,
                new RectangleF(6, 75 - numRows * 13, maxWidth, numRows * 13));


            // Set image to buttons.
            UpImage = _modifiedUpImage;
            DownImage = _modifiedDownImage;

            // Dispose graphic objects.
            blackBrush.Dispose();
            g1.Dispose();
            g2.Dispose();
        }

        /// <summary>
        /// OnClick event receiver. Notifies parent.
        /// </summary>
        /// <param name="e">EventArgs - the parameters of the OnClick event.</param>
        protected override void OnClick(System.EventArgs e)
        {
            if (this.Parent == null)
                return;

            // The cast assumes the item's parent is a TpsCtrlDropDownMenu; any other parent throws
            // InvalidCastException.
            TpsCtrlDropDownMenu menu = (TpsCtrlDropDownMenu)this.Parent;
            // The menu reacts before the item's own Click is raised.
            menu.ItemIsClicked(this);
            
            base.OnClick(e);

            // Focusing after the click keeps an item focused, so the focus-loss check can later
            // close the list.
            this.Focus();
        }

        /// <summary>
        /// Lost focus event receiver. Notifies parent.
        /// </summary>
        /// <param name="e">EventArgs - the parameters of the LostFocus event.</param>
        protected override void OnLostFocus(System.EventArgs e)
        {
            base.OnLostFocus(e);

            TpsCtrlDropDownMenu menu = (TpsCtrlDropDownMenu)this.Parent;
            menu.ItemHasLostFocus(this);
        }

        /// <summary>
        /// Got focus event receiver. Notifies parent.
        /// </summary>
        /// <param name="e">EventArgs - the parameters of the GotFocus event.</param>
        protected override void OnGotFocus(System.EventArgs e)
        {
            base.OnGotFocus(e);

            TpsCtrlDropDownMenu menu = (TpsCtrlDropDownMenu)this.Parent;
            menu.ItemHasGotFocus(this);
        }
    }
}
