/*
 * Draws menu items itself: a plain item shows its text and a shortcut label, while an item whose
 * colour string starts with "#C_" shows a name followed by up to eight colour swatches.
 * OnMeasureItem runs before OnDrawItem and fills mBuffer and the swatch size fields that drawing
 * reads. A parent item can own a contiguous block of generated children: hUpdateDynamicItems,
 * marshalled onto the form's UI thread by UpdateDynamicItems, parses an encoded string into a
 * separator, an optional disabled header and palette items, replacing the previous block.
 * getDynamicItem, getLiveDynamicItem and getLiveCustomThemeItem copy such items, or build them
 * from dictionaries, into another menu and wire the stored click handlers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;

public class OneTierMenuItem : MenuItem, Workstation_Integration.IDesktopMenu
{

    private int mFlag;

    /// <summary>
    /// For palette items this is the swatch width (the measured text height); for text items it is
    /// the full item width. OnDrawItem uses it as the width of each colour box.
    /// </summary>
    private int mInternalWidth;

    /// <summary>
    /// For palette items this is the swatch height. For text items it is the item height, and for a
    /// separator it is the sample text height plus 6.
    /// </summary>
    private int mInternalHeight;

    private System.Drawing.Image mIcon;

    /// <summary>
    /// This click handler is attached to every item built by the dynamic-item methods except custom
    /// theme items.
    /// </summary>
    private EventHandler mEventHandler;

    /// <summary>
    /// This click handler is attached only to items built by getLiveCustomThemeItem.
    /// </summary>
    private EventHandler mThemeEventHandler;

    /// <summary>
    /// Holds the selected ID from the last update. A generated item is checked when its text equals
    /// this value, and the value is part of the no-change test.
    /// </summary>
    private string mDynamicSelectedString;

    /// <summary>
    /// Holds a colour list of the form #C_n,n,... for palette items, and null otherwise; ToString
    /// and ColorRGB return it.
    /// </summary>
    private string mDynamicItemString;

    /// <summary>
    /// This is the label drawn before a palette item's swatches, and also the text measured to size
    /// them.
    /// </summary>
    private string mName;

    /// <summary>
    /// This is the position in MenuItems where the generated block starts.
    /// </summary>
    private int mDynamicItemsStringIndex;

    /// <summary>
    /// Counts the entries in the generated block, including the separator and header, so that the
    /// whole block can be removed on the next update.
    /// </summary>
    private int mDynamicItemsStringCount;

    /// <summary>
    /// Holds the encoded string from the last update; it is compared with the next string so that
    /// rebuilding is skipped when nothing changed.
    /// </summary>
    private string mDynamicItemsString;

    /// <summary>
    /// Holds the text plus shortcut label built on the first measure; it is created lazily and
    /// reused by OnDrawItem for plain items.
    /// </summary>
    private StringBuilder mBuffer;

    public OneTierMenuItem()
    {
        mInternalWidth = 0;
        mInternalHeight = 0;
        mIcon = null;
        mEventHandler = null;
        mDynamicSelectedString = null;
        mDynamicItemString = null;
        // -1 means no dynamic range has been set, so hUpdateDynamicItems does nothing until
        // SetDynamicItemsStringIndex is called.
        mDynamicItemsStringIndex = -1;
        mDynamicItemsStringCount = 0;
        mDynamicItemsString = null;
        mName = null;
        mBuffer = null;

        OwnerDraw = true;
        // Mono measures an owner-drawn item (through OnMeasureItem) only when a handler is attached.
        MeasureItem += delegate { };
    }

    public void SetIcon(System.Drawing.Image iIcon)
    {
        mIcon = iIcon;
    }

    public void SetEventHandler(EventHandler iEventHandler)
    {
        mEventHandler = iEventHandler;
    }

    public void SetThemeEventHandler(EventHandler iEventHandler)
    {
        mThemeEventHandler = iEventHandler;
    }


    /// <summary>
    /// Sets where the generated block starts; until this is called, a block update does nothing.
    /// </summary>
    public void SetDynamicItemsStringIndex(int iIndex)
    {
        mDynamicItemsStringIndex = iIndex;
    }

    /// <summary>
    /// Marshals the rebuild onto the UI thread of the form that owns the main menu, through Invoke,
    /// which blocks until the rebuild finishes. An item not attached to a main menu ignores the
    /// call.
    /// </summary>
    public void UpdateDynamicItems(string iParentText, string iItemsString, string iSelectedID)
    {
        UpdateDynamicItemsDelegate lUpdateDynamicItems = new UpdateDynamicItemsDelegate(hUpdateDynamicItems);

        if (this.GetMainMenu() != null)
            this.GetMainMenu().GetForm().Invoke(lUpdateDynamicItems, new object[] { iParentText, iItemsString, iSelectedID });
    }

    /// <summary>
    /// Palette items report their colour string instead of the default text; getDynamicItem copies
    /// this value into new items.
    /// </summary>
    public override string ToString()
    {
        if (mDynamicItemString != null)
            return mDynamicItemString;

        return base.ToString();
    }

    /// <summary>
    /// Copies the dynamic items whose Tag text equals the given type into dynamicItem, each with
    /// the source's Name (its ID) and Text.
    /// </summary>
    public void getDynamicItem (OneTierMenuItem dynamicItem, int type)
    {
        // Walks the generated block, which also holds the separator and the optional header. Those
        // have no Tag, so the null check skips them before the cast to OneTierMenuItem. A Tag of
        // "2" matches a type of 2.
        for (int index = 0; index < mDynamicItemsStringCount; ++index)
        {
            Object lTag = this.MenuItems[mDynamicItemsStringIndex + index].Tag;

            if (lTag != null && lTag.ToString().Equals(type.ToString()))
            {
                OneTierMenuItem lDynamicItem = new OneTierMenuItem();

                lDynamicItem.Name = this.MenuItems[mDynamicItemsStringIndex + index].Name;
                lDynamicItem.Text = this.MenuItems[mDynamicItemsStringIndex + index].Text;
                lDynamicItem.mName = ((OneTierMenuItem)this.MenuItems[mDynamicItemsStringIndex + index]).mName;
                lDynamicItem.Checked = this.MenuItems[mDynamicItemsStringIndex + index].Checked;
                // Copies the colour string (through ToString) so that the copy is also drawn as a
                // palette row.
                lDynamicItem.mDynamicItemString = this.MenuItems[mDynamicItemsStringIndex + index].ToString();
                lDynamicItem.Click += mEventHandler;
                dynamicItem.MenuItems.Add(lDynamicItem);
            }
        }
    }

    /// <summary>
    /// Builds palette items from dictionaries whose paletteType, converted to text, equals type;
    /// other entries, and entries without paletteType, are skipped.
    /// </summary>
    public void getLiveDynamicItem(OneTierMenuItem dynamicItem, List<Dictionary<string, Object>> iThmList, int type)
    {
        String lColors;
        Object value = null;

        foreach (Dictionary<string, Object> lThmDict in iThmList)
        {
            value = null;
            string lPaletteType = null;
            if (lThmDict.TryGetValue("paletteType", out value) && value != null)
            {
                lPaletteType = value.ToString();
            }
            if (lPaletteType != null && lPaletteType.Equals(type.ToString()))
            {
                OneTierMenuItem lDynamicItemNew = new OneTierMenuItem();
                // The remaining keys are optional: a missing key leaves that property at its
                // default, but a key that is present with a null value makes ToString throw.
                if (lThmDict.TryGetValue("paletteObjectID", out value))
                {
                    lDynamicItemNew.Name = value.ToString();
                }
                if (lThmDict.TryGetValue("name", out value))
                {
                    lDynamicItemNew.Text = value.ToString();
                    lDynamicItemNew.mName = value.ToString();
                }
                if (lThmDict.TryGetValue("colors", out value))
                {
                    // Flattens the printed list into comma-separated numbers: text such as [
                    // "255", "65280" ] spread over several lines becomes 255,65280 and is stored
                    // as #C_255,65280.
                    lColors = value.ToString();
                    lColors = lColors.Replace("[", string.Empty);
                    lColors = lColors.Replace("]", string.Empty);
                    lColors = lColors.Replace("\"", string.Empty);
                    lColors = lColors.Replace("\r", string.Empty);
                    lColors = lColors.Replace("\n", string.Empty);
                    lColors = lColors.Replace(" ", string.Empty);
                    lColors = lColors.Trim();
                    lDynamicItemNew.mDynamicItemString = "#C_" + lColors;

                }
                if (lThmDict.TryGetValue("checked", out value))
                {
                    // Convert.ToBoolean accepts a bool or the strings True and False; any other
                    // text throws a FormatException.
                    lDynamicItemNew.Checked = Convert.ToBoolean(value);
                }
                lDynamicItemNew.Click += mEventHandler;
                dynamicItem.MenuItems.Add(lDynamicItemNew);
            }
        }
    }

    /// <summary>
    /// Adds one item per dictionary with no type filter, taking Name from id and Text from name.
    /// These items get no colour string, so they are drawn as plain text, and their clicks go to
    /// the theme handler.
    /// </summary>
    public void getLiveCustomThemeItem(OneTierMenuItem dynamicItem, List<Dictionary<string, Object>> iThmList)
    {
        OneTierMenuItem lDynamicItemNew;
        Object value = null;

        foreach (Dictionary<string, Object> lThmDict in iThmList)
        {
            lDynamicItemNew = new OneTierMenuItem();
            value = null;
            if (lThmDict.TryGetValue("id", out value))
            {
                lDynamicItemNew.Name = value.ToString();
            }
            if (lThmDict.TryGetValue("name", out value))
            {
                lDynamicItemNew.Text = value.ToString();
            }
            if (lThmDict.TryGetValue("checked", out value))
            {
                lDynamicItemNew.Checked = Convert.ToBoolean(value);
            }
            lDynamicItemNew.Click += mThemeEventHandler;
            dynamicItem.MenuItems.Add(lDynamicItemNew);
        }
    }

    /// <summary>
    /// These new members hide the MenuItem properties to add U1 marshalling, so native callers see
    /// one-byte bools; get and set pass straight to the base property.
    /// </summary>
    public new bool Enabled
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return base.Enabled;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            base.Enabled = value;
        }
    }

    public new bool Visible
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return base.Visible;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            base.Visible = value;
        }
    }

    public new bool Checked
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return base.Checked;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            base.Checked = value;
        }
    }

    /// <summary>
    /// Passes straight to the base Text; changing it later causes OnMeasureItem to reset mBuffer.
    /// </summary>
    public new string Text
    {
        get
        {
            return base.Text;
        }
        set
        {
            base.Text = value;
        }
    }

    /// <summary>
    /// Returns the raw #C_ string, or null for items that are not palette rows.
    /// </summary>
    public string ColorRGB
    {
        get
        {
            return mDynamicItemString;
        }
    }

    /// <summary>
    /// Declared virtual, which lets a subclass replace the click; here it only calls the base.
    /// </summary>
    public virtual void PerformClick()
    {
        base.PerformClick();
    }
    
    /// <summary>
    /// Sizes the item from either the palette name or the cached text. A palette row's width is one
    /// square per colour (its side is the text height) plus 126 for the label; for example, a text
    /// height of 15 with 8 colours gives 15 * 8 + 126 = 246. Hidden items get only the base
    /// measurement.
    /// </summary>
    protected override void OnMeasureItem(MeasureItemEventArgs e)
    {
        base.OnMeasureItem(e);
        if (Visible)
        {
            if (mBuffer == null)
            {
                mBuffer = new StringBuilder(255);
            }

            int lColorCount = 0;

            bool lDrawColor = false;

            // The text buffer is filled only while it is empty; later measures reuse it and, if
            // Text has changed, reset it to Text alone. Palette items never append to the buffer,
            // so they take this branch on every measure.
            if (mBuffer.Length <= 0)
            {
                if (mDynamicItemString != null && mDynamicItemString.Length > 0 &&
                    mDynamicItemString.StartsWith("#C_"))
                {
                    lDrawColor = true;

                    // Counts colours by the commas after the #C_ prefix: "#C_1,2,3" finds commas
                    // at 4 and 6 (a count of 2), then the tail starting at 7 adds a third. At most
                    // 8 are kept.
                    int lStartOffset = 3;
                    int lEndOffset = mDynamicItemString.IndexOf(",", 3);
                    if (lEndOffset > -1)
                    {
                        do
                        {
                            ++lColorCount;

                            lStartOffset = lEndOffset + 1;
                            lEndOffset = mDynamicItemString.IndexOf(",", lStartOffset);
                        } while (lEndOffset > -1);
                    }
                    // The last colour has no trailing comma, so any remaining text counts as one
                    // more colour; "#C_" alone gives 0.
                    if (lStartOffset < mDynamicItemString.Length)
                    {
                        ++lColorCount;
                    }
                    if (lColorCount > 8)
                    {
                        lColorCount = 8;
                    }

                }
                else
                {
                    // A tab follows the text, then a label for one of the listed shortcuts; any
                    // other shortcut gets no label.
                    mBuffer.Append(Text);

                    if (ShowShortcut)
                    {
                        mBuffer.Append("\t");

                        Shortcut lShortcut = Shortcut;

                        if (lShortcut == Shortcut.CtrlQ)
                        {
                            mBuffer.Append("\tCtrl+Q");
                        }
                        else if (lShortcut == Shortcut.F1)
                        {
                            mBuffer.Append("\tF1");
                        }
                        else if (lShortcut == Shortcut.ShiftF5)
                        {
                            mBuffer.Append("\tShift+F5");
                        }
                        else if (lShortcut == Shortcut.CtrlI)
                        {
                            mBuffer.Append("Ctrl+I");
                        }
                        else if (lShortcut == Shortcut.CtrlN)
                        {
                            mBuffer.Append("\tCtrl+N");
                        }
                        else if (lShortcut == Shortcut.CtrlO)
                        {
                            mBuffer.Append("\tCtrl+O");
                        }
                        else if (lShortcut == Shortcut.CtrlS)
                        {
                            mBuffer.Append("\tCtrl+S");
                        }
                        else if (lShortcut == Shortcut.CtrlShiftI)
                        {
                            mBuffer.Append("\tCtrl+Shift+I");
                        }
                        else if (lShortcut == Shortcut.CtrlShiftP)
                        {
                            mBuffer.Append("\tCtrl+Shift+P");
                        }
                        else if (lShortcut == Shortcut.CtrlShiftS)
                        {
                            mBuffer.Append("Ctrl+Shift+S");
                        }

                    
                    }
                }
            }
            else if (Text != mBuffer.ToString())
            {
                mBuffer.Clear();
                mBuffer.Append(Text);
            }

            Size lSize;
            int lNameLength = lColorCount > 8 ? 8 : lColorCount;

            if (lDrawColor)
            {
                // add width for color label, 8 colors
                SizeF lMeasuredSize = e.Graphics.MeasureString(mName, SystemFonts.MenuFont);
                lSize = lMeasuredSize.ToSize();

                e.ItemWidth = lSize.Height * lNameLength + 126;
                // Each swatch is a square whose side is the name's text height.
                mInternalWidth = lSize.Height;
            }
            else
            {

                SizeF lMeasuredSize = e.Graphics.MeasureString(mBuffer.ToString(), SystemFonts.MenuFont);
                lSize = lMeasuredSize.ToSize();

                e.ItemWidth = lSize.Width + 20;
                mInternalWidth = e.ItemWidth;
            }


            if (Text.Equals("-"))
            {
                // the height of a seperate is 2
                SizeF lMeasuredSize = e.Graphics.MeasureString("Sample", SystemFonts.MenuFont);
                Size lSampleSize = lMeasuredSize.ToSize();

                // The separator row is 2 pixels tall, while mInternalHeight keeps the sample text
                // height plus 6.
                e.ItemHeight = 2;
                mInternalHeight = lSampleSize.Height + 6;
            }
            else if (lDrawColor)
            {
                // Palette rows get 3 pixels of padding above and below the swatches, matching the
                // y + 3 used when drawing.
                e.ItemHeight = lSize.Height + 6;
                mInternalHeight = lSize.Height;
            }
            else
            {
                e.ItemHeight = lSize.Height + 6;
                mInternalHeight = e.ItemHeight;
            }
        }
    }

    /// <summary>
    /// Paints the background by selection state, then a left gutter holding an icon, a check glyph
    /// or blank space, then either the palette label and swatches or the buffered text. It relies
    /// on OnMeasureItem having already filled mBuffer and the swatch sizes.
    /// </summary>
    protected override void OnDrawItem(DrawItemEventArgs e)
    {
        base.OnDrawItem(e);
        if (Visible)
        {
            if (Text.Equals("-"))
            {
                // A separator is drawn as a 2-pixel sunken line across the full width.
                Rectangle lRect = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, 2);
                System.Windows.Forms.ControlPaint.DrawBorder3D(e.Graphics, lRect, Border3DStyle.SunkenOuter);
            }
            else
            {
                if ((e.State & DrawItemState.Selected) != 0)
                {
                    e.Graphics.FillRectangle(SystemBrushes.MenuHighlight, e.Bounds);
                }
                else
                {
                    e.Graphics.FillRectangle(SystemBrushes.Menu, e.Bounds);
                    if ((e.State & DrawItemState.Focus) != 0)
                    {
                        ControlPaint.DrawFocusRectangle(e.Graphics, e.Bounds);
                    }
                }

                Brush lBrushText = null;
                Color lTextColor = new Color();
                Color lColor = new Color();

                // Disabled takes precedence over selected, so a highlighted disabled item still
                // gets grey text.
                if (!Enabled)
                {
                    lBrushText = SystemBrushes.GrayText;
                    lTextColor = SystemColors.GrayText;
                    lColor = SystemColors.Menu;
                }
                else if ((e.State & DrawItemState.Selected) != 0)
                {
                    lBrushText = SystemBrushes.HighlightText;
                    lTextColor = SystemColors.HighlightText;
                    lColor = SystemColors.MenuHighlight;
                }
                else
                {
                    lBrushText = SystemBrushes.MenuText;
                    lTextColor = SystemColors.MenuText;
                    lColor = SystemColors.Menu;
                }

                int lIntX = e.Bounds.X;

                if (mIcon != null)
                {
                    int lIconOffset = 0;

                    // Centres the icon vertically; the same offset, doubled, is used as horizontal
                    // padding after it. A 16-pixel icon in a 22-pixel row gives offset 3 and
                    // advances x by 16 + 7.
                    if (e.Bounds.Height > mIcon.Height)
                    {
                        lIconOffset = (e.Bounds.Height - mIcon.Height) / 2;
                    }
                    else
                    {
                        lIconOffset = 1;
                    }

                    if (Enabled)
                    {
                        // The icon is drawn square, using its height for both sides.
                        e.Graphics.DrawImage(this.mIcon, e.Bounds.X, e.Bounds.Y + lIconOffset, this.mIcon.Height, this.mIcon.Height);
                    }
                    else
                    {
                        Color lTransparentColor = SystemColors.Menu;
                        ControlPaint.DrawImageDisabled(e.Graphics, this.mIcon, e.Bounds.X, e.Bounds.Y + lIconOffset, lTransparentColor);
                    }

                    lIntX += this.mIcon.Height + lIconOffset * 2 + 1;
                }
                else if (Checked && Enabled)
                {
                    // For a 22-pixel row, the glyph is 16 pixels square at y + 3, and the text
                    // starts 17 pixels in. A checked item that is disabled gets no glyph and falls
                    // through to the blank gutter.
                    int lGlyphSize = e.Bounds.Height - 6;
                    Rectangle lRect = new Rectangle(e.Bounds.X, e.Bounds.Y + 3, lGlyphSize, lGlyphSize);

                    if (RadioCheck)
                    {
                        ControlPaint.DrawMenuGlyph(e.Graphics, lRect, MenuGlyph.Bullet, lTextColor, lColor);
                    }
                    else
                    {
                        ControlPaint.DrawMenuGlyph(e.Graphics, lRect, MenuGlyph.Checkmark, lTextColor, lColor);
                    }
                    lIntX += lGlyphSize + 1;
                }
                else
                {
                    // With no icon or glyph, the text is indented by the row height minus 5.
                    lIntX += e.Bounds.Height - 5;
                }

                if (mDynamicItemString != null && mDynamicItemString.Length > 0 &&
                    mDynamicItemString.StartsWith("#C_"))
                {
                    SolidBrush lBrushColor = new SolidBrush(Color.FromArgb(0, 0, 0));
                    // draw label name
                    SizeF lMeasuredSize = e.Graphics.MeasureString(mName, SystemFonts.MenuFont);
                    Size lNameSize = lMeasuredSize.ToSize();

                    StringBuilder lBuff = new StringBuilder(255);
                    // Names wider than 120 pixels are cut: characters are added one at a time
                    // until the text just exceeds 108 pixels, then "..." is appended.
                    if (lNameSize.Width > 120)
                    {
                        int idx = 0;
                        lMeasuredSize = e.Graphics.MeasureString(lBuff.ToString(), SystemFonts.MenuFont);
                        Size lSize = lMeasuredSize.ToSize();
                        if (lSize.Width <= 108)
                        {
                            do
                            {
                                lBuff.Append(mName.Substring(idx++, 1));
                                lMeasuredSize = e.Graphics.MeasureString(lBuff.ToString(), SystemFonts.MenuFont);
                                lSize = lMeasuredSize.ToSize();
                            }
                            while (lSize.Width <= 108);
                        }
                        lBuff.Append("...");
                    }
                    else
                    {
                        lBuff.Append(mName);
                    }
                    e.Graphics.DrawString(lBuff.ToString(), e.Font, lBrushText, lIntX, e.Bounds.Y + 3);
                    // The label always takes a 125-pixel column, so swatches line up across rows;
                    // the measure step reserves 126.
                    lIntX += 125;

                    // draw color

                    int lStartOffset = 3;
                    // Uses the same comma scan as OnMeasureItem, drawing each colour as it is
                    // parsed and stopping after 8.
                    int lEndOffset = mDynamicItemString.IndexOf(",", 3);
                    int lColorCount = 0;
                    if (lEndOffset > -1)
                    {
                        while (lColorCount < 8)
                        {
                            // Each value must parse as a decimal Int32; any other text throws a
                            // FormatException.
                            int lOleColor = Convert.ToInt32(mDynamicItemString.Substring(lStartOffset, lEndOffset - lStartOffset));

                            // Convert OLE color into RGB values
                            Color lRealColor = Color.FromArgb(lOleColor & 0xFF, lOleColor >> 8 & 0xFF, lOleColor >> 16 & 0xFF);
                            // The low byte is red, the next byte green and the next blue: 255
                            // gives pure red, and 65280 (0x00FF00) gives pure green.
                            lBrushColor.Color = lRealColor;

                            e.Graphics.FillRectangle(lBrushColor, lIntX, e.Bounds.Y + 3, mInternalWidth, mInternalHeight);
                            lIntX += mInternalWidth;

                            lStartOffset = lEndOffset + 1;
                            lEndOffset = mDynamicItemString.IndexOf(",", lStartOffset);
                            ++lColorCount;
                            if (lEndOffset <= -1)
                            {
                                break;
                            }
                        }
                    }
                    // Draws the value after the last comma, unless 8 boxes have already been
                    // drawn.
                    if (lStartOffset < mDynamicItemString.Length &&
                        lColorCount < 8)
                    {
                        int lOleColor =
                            Convert.ToInt32(mDynamicItemString.Substring(lStartOffset,
                                                                         mDynamicItemString.Length - lStartOffset));

                        // Convert OLE color into RGB values
                        Color lRealColor = Color.FromArgb(lOleColor & 0xFF, lOleColor >> 8 & 0xFF, lOleColor >> 16 & 0xFF);
                        lBrushColor.Color = lRealColor;

                        e.Graphics.FillRectangle(lBrushColor, lIntX, e.Bounds.Y + 3, mInternalWidth, mInternalHeight);
                    }
                    // The brush is created for each draw and disposed here.
                    lBrushColor.Dispose();
                }
                else
                {

                    // Plain items draw the text plus shortcut label cached by OnMeasureItem, not
                    // Text directly.
                    e.Graphics.DrawString(mBuffer.ToString(), e.Font, lBrushText, lIntX, e.Bounds.Y + 3);
                }
            }
        }
    }

    /// <summary>
    /// Replaces the generated block with items parsed from iItemsString. It does nothing until a
    /// start index is set, or when both the string and the selected ID match the last call.
    /// Otherwise it removes the old block and inserts new items from the start index.
    /// </summary>
    protected void hUpdateDynamicItems(string iParentText, string iItemsString, string iSelectedID)
    {
        if (mDynamicItemsStringIndex < 0)
        {
        }
        else if (iItemsString == mDynamicItemsString && iSelectedID == mDynamicSelectedString)
        {
        }
        else
        {

            // have to clear number of remove menu items 
            int lFirstIndex = mDynamicItemsStringIndex;
            // Removal runs from the last entry back to the first so that earlier indices stay
            // valid; with a count of 0, the loop is skipped.
            int i = lFirstIndex + mDynamicItemsStringCount - 1;
            if (i >= lFirstIndex)
            {
                do
                {
                    this.MenuItems.RemoveAt(i);
                    i--;
                }
                while (i >= mDynamicItemsStringIndex);
            }
            mDynamicSelectedString = iSelectedID;
            mDynamicItemsString = iItemsString;
            mDynamicItemsStringCount = 0;

            int lSectionCount = 0;
            int lMenuIdx = mDynamicItemsStringIndex;
            // A null or empty string leaves the block empty, with a count of 0.
            if (iItemsString != null && mDynamicItemsString.Length > 0)
            {
                int lIdx = 0;
                string lItemStr;
                do
                {
                    // Search an Element
                    int lPos = mDynamicItemsString.IndexOf(@"\n", lIdx);
                    if (lPos != -1)
                    {
                        lItemStr = mDynamicItemsString.Substring(lIdx, lPos - lIdx);
                        lIdx = lPos + 2;
                    }
                    else
                    {
                        lItemStr = mDynamicItemsString.Substring(lIdx);
                        lIdx = -1;
                    }

                    // Empty elements, such as those between two consecutive separators or after a
                    // trailing one, are skipped.
                    if (lItemStr != null && lItemStr.Length > 0)
                    {
                        // add a seperator
                        if (lSectionCount == 0)
                        {
                            // The separator and header are added only before the first element.
                            // The header is disabled so it cannot be clicked, and an empty
                            // iParentText omits it.
                            MenuItem lMenuItem = new MenuItem();
                            lMenuItem.Text = "-";
                            this.MenuItems.Add(lMenuIdx++, lMenuItem);

                            if (iParentText != "")
                            {
                                lMenuItem = new OneTierMenuItem();
                                lMenuItem.Text = iParentText;
                                lMenuItem.Enabled = false;
                                this.MenuItems.Add(lMenuIdx++, lMenuItem);
                            }
                        }

                        // go to #C_
                        int lDynamicItemPos = lItemStr.LastIndexOf("#C_");
                        // An element has the form Text#Name#Tag#C_colours or Text#Name#C_colours:
                        // "Warm#id1#2#C_255,65280" gives Text "Warm", Name "id1", Tag "2" and
                        // colour string "#C_255,65280". An element without #C_ or without a #
                        // makes Substring throw on the index -1.
                        string lElementName = lItemStr.Substring(0, lDynamicItemPos);

                        OneTierMenuItem lPaletteItem = new OneTierMenuItem();

                        lPaletteItem.mDynamicItemString = (lItemStr.Substring(lDynamicItemPos));

                        // get Internal Id
                        int lFirstHash = lElementName.IndexOf("#");
                        int lLastHash = lElementName.LastIndexOf("#");
                        string lItemText = lElementName.Substring(0, lFirstHash);
                        // With only one # before #C_, everything after it becomes the name and Tag
                        // stays null, so getDynamicItem never returns that item.
                        if (lLastHash > lFirstHash)
                        {
                            int lNameLength = lLastHash - lFirstHash - 1;
                            lPaletteItem.mName = lElementName.Substring(lFirstHash + 1, lNameLength);
                            lPaletteItem.Name = lElementName.Substring(lFirstHash + 1, lNameLength);
                            lPaletteItem.Tag = lElementName.Substring(lLastHash + 1);
                        }
                        else
                        {
                            lPaletteItem.mName = lElementName.Substring(lFirstHash + 1);
                            lPaletteItem.Name = lElementName.Substring(lFirstHash + 1);
                        }

                        lPaletteItem.Text = lItemText;

                        // The check compares the display text, not the parsed name, with the
                        // selected ID.
                        lPaletteItem.Checked = (lItemText == mDynamicSelectedString);
                        lPaletteItem.Click += mEventHandler;
                        this.MenuItems.Add(lMenuIdx++, lPaletteItem);

                        ++lSectionCount;
                    }
                } while (lIdx != -1);
            }

            // The count covers the separator and header too, so the next update removes them along
            // with the palette items.
            mDynamicItemsStringCount = lMenuIdx - mDynamicItemsStringIndex;
        }
    }

    /// <summary>
    /// Matches the signature of hUpdateDynamicItems so that the method can be passed to
    /// Control.Invoke.
    /// </summary>
    private delegate void UpdateDynamicItemsDelegate(string iParentText, string iItemsString, string iSelectedID);
}
