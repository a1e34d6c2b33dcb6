/*
 * Backs an export-settings dialog whose form holds the scene path, output data format, prefab-tag
 * flag and two natively allocated name lists, and routes button, combo-box and checkbox events to
 * option loading and animation editing. Animation entries live in an owner-drawn AnimListView, and
 * each item owns an unmanaged VString block for its animation info. CatOptions runs
 * EnumSelectedOptions and then appends each item's block to an output options string. Removing
 * items disposes them so their native memory is released, and the form frees its name lists in
 * Dispose. Small control subclasses swallow mouse-wheel input so scrolling over a field does not
 * change it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace c
{
    public partial class ExportOptionsForm : Form
    {
        /// <summary>
        /// Defaults to BINARY_COMPACT with prefab tagging off. AllocHGlobal does not initialize
        /// memory, so each name-list block is overwritten with a default-constructed NativeNameList
        /// right after allocation; Dispose later destroys and frees both.
        /// </summary>
        public unsafe ExportOptionsForm()
        {
            InitializeComponent();
            m_dataFormat = VGVisionImporterExporter.DataFormat.BINARY_COMPACT;
            m_PrefabTagMode = false;
            m_rootBoneNames = (NativeNameList*)Marshal.AllocHGlobal(sizeof(NativeNameList));
            *m_rootBoneNames = new NativeNameList();
            m_pivotNodeNames = (NativeNameList*)Marshal.AllocHGlobal(sizeof(NativeNameList));
            *m_pivotNodeNames = new NativeNameList();
        }

        public string GetScenePath()
        {
            return m_scenePath;
        }

        public void SetScenePath(string value)
        {
            m_scenePath = value;
        }

        public VGVisionImporterExporter.DataFormat GetDataFormat()
        {
            return m_dataFormat;
        }

        public void SetDataFormat(VGVisionImporterExporter.DataFormat df)
        {
            m_dataFormat = df;
        }

        public bool GetPrefabTagMode()
        {
            return m_PrefabTagMode;
        }

        public void SetPrefabTagMode(bool bActivated)
        {
            m_PrefabTagMode = bActivated;
        }

        unsafe public void EnumOptions(VString* optionsString, Panel p, System.String indent)
        {
            EnumOptions(optionsString, p, indent, false);
        }

        /// <summary>
        /// Searches only the form's direct children for OPTIONS_VIEW_NAME; with no match nothing is
        /// enumerated, and a match that is not a Panel makes the cast throw.
        /// </summary>
        unsafe public void EnumOptions(VString* optionsString)
        {
            Control[] panels = Controls.Find(OPTIONS_VIEW_NAME, false);
            if (panels.Length > 0)
                EnumOptions(optionsString, (Panel)panels[0], "");
        }

        /// <summary>
        /// Items are expected to be PresetNameAndPath; the range check skips SelectedIndex -1, so
        /// only a real choice reloads options from that preset's path and redraws.
        /// </summary>
        void SwitchExportConfigPreset(object sender, System.EventArgs e)
        {
            NoWheelComboBoxText senderObj = (NoWheelComboBoxText)sender;
            int indx = senderObj.SelectedIndex;
            if (indx >= 0 && indx < senderObj.Items.Count)
            {
                LoadOptionsAndRedrawGUI(((PresetNameAndPath)senderObj.Items[indx]).GetPath());
            }
        }

        /// <summary>
        /// The filter offers .exp.cfg files and .vExporter files, and either kind is handed to
        /// LoadOptionsAndRedrawGUI. The dialog is disposed whether or not a file was chosen.
        /// </summary>
        void ImportExportConfigPreset(System.Object sender, System.EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Import Export-Settings File";
            ofd.Filter = "Export configuration|*.exp.cfg|Vision 8.1 export configuration|*.vExporter";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                LoadOptionsAndRedrawGUI(ofd.FileName);
            }
            ofd.Dispose();
        }

        /// <summary>
        /// The three AddNewAnim_Source handlers differ only in the animation-source type they pass
        /// with the clicked button.
        /// </summary>
        void AddNewAnim_Source_Bone(object sender, System.EventArgs e)
        {
            AddNewAnim_Source((Button)sender, VExporterOptions.AnimInfo.Type.ANIMATION_SOURCE_BONE);
        }

        void AddNewAnim_Source_Muscle(object sender, System.EventArgs e)
        {
            AddNewAnim_Source((Button)sender, VExporterOptions.AnimInfo.Type.ANIMATION_SOURCE_MUSCLE);
        }

        void AddNewAnim_Source_Morph(System.Object sender, System.EventArgs e)
        {
            AddNewAnim_Source((Button)sender, VExporterOptions.AnimInfo.Type.ANIMATION_SOURCE_MORPH);
        }

        /// <summary>
        /// Depends on layout: the button's parent is a TableLayoutPanel whose first control is the
        /// AnimListView.
        /// </summary>
        void RemoveAnim(System.Object sender, System.EventArgs e)
        {
            AnimListView lv = (AnimListView)((TableLayoutPanel)((Button)sender).Parent).Controls[0];
            lv.RemoveSelectedAnims();
        }

        /// <summary>
        /// Only the checkbox named useActiveRange has an effect. It scans its grandparent's
        /// controls for two-child TableLayoutPanels whose second child is exactly a
        /// NoWheelNumericUpDown named start or end, and disables those rows while checked;
        /// unchecking re-enables them.
        /// </summary>
        void OnCheckBoxChange(System.Object sender, System.EventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            if (cb.Name == "useActiveRange")
            {
                foreach (Control c in cb.Parent.Parent.Controls)
                {
                    if (c.GetType() == typeof(TableLayoutPanel) &&
                        c.Controls.Count == 2 && c.Controls[1].GetType() == typeof(NoWheelNumericUpDown))
                    {
                        if (c.Controls[1].Name == "start" || c.Controls[1].Name == "end")
                        {
                            c.Enabled = (cb.Checked == false);
                        }
                    }
                }
            }
        }

        // Prevent unsafe data
        void ValidateOnFormClose(System.Object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Validation runs only for user or unspecified closes and only when the result is OK,
            // so cancelling skips it.
            if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
            {
                if (DialogResult == DialogResult.OK)
                {
                    ((AnimListView)(m_animListView)).EnumSelectedOptions();
                    // EnumSelectedOptions runs before the check, as in CatOptions. Each item with
                    // end before start shows its own error box and cancels the close: start 10,
                    // end 5 keeps the dialog open, start 10, end 10 passes.
                    foreach (ListViewItem_Anim item in ((AnimListView)(m_animListView)).Items)
                    {
                        if (item.GetEnd() < item.GetStart())
                        {
                            MessageBox.Show("Animation \"" + item.GetName() + "\" has an earlier end time than start time.", "Error");
                            e.Cancel = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Name lists are released only on the disposing path; a finalizer-driven call reaches only
        /// base.Dispose(false). Destroy gets each pointer while its block is still allocated, then
        /// the block is freed.
        /// </summary>
        protected override unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_rootBoneNames != null)
                {
                    NativeNameList.Destroy(m_rootBoneNames);
                    Marshal.FreeHGlobal((IntPtr)m_rootBoneNames);
                }
                if (m_pivotNodeNames != null)
                {
                    NativeNameList.Destroy(m_pivotNodeNames);
                    Marshal.FreeHGlobal((IntPtr)m_pivotNodeNames);
                }

                base.Dispose(true);
            }
            else
            {
                base.Dispose(false);
            }
        }

        private string m_scenePath;
        private VGVisionImporterExporter.DataFormat m_dataFormat;
        private bool m_PrefabTagMode;
        /// <summary>
        /// Unmanaged blocks owned by this form from construction until Dispose.
        /// </summary>
        unsafe private NativeNameList* m_rootBoneNames;
        unsafe private NativeNameList* m_pivotNodeNames;
        /// <summary>
        /// Declared as ListView but cast to AnimListView by close-time validation.
        /// </summary>
        private ListView m_animListView;
    };

    /// <summary>
    /// Overrides the wheel handler without calling the base, so the wheel cannot step the value.
    /// </summary>
    public class NoWheelNumericUpDown : NumericUpDown
    {
        protected override void OnMouseWheel(MouseEventArgs e)
        {
        }
    };

    /// <summary>
    /// Same wheel suppression for a combo box; the text-change override only delegates to the base.
    /// SwitchExportConfigPreset casts its sender to this type.
    /// </summary>
    public class NoWheelComboBoxText : ComboBox
    {
        protected override void OnMouseWheel(MouseEventArgs e)
        {
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
        }
    };

    /// <summary>
    /// The shown members match NoWheelComboBoxText.
    /// </summary>
    public class NoWheelComboBoxIndex : ComboBox
    {
        protected override void OnMouseWheel(MouseEventArgs e)
        {
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
        }
    };

    /// <summary>
    /// List item that owns an unmanaged VString block for its animation info, plus an integer start
    /// and end.
    /// </summary>
    public class ListViewItem_Anim : ListViewItem, IDisposable
    {
        /// <summary>
        /// Allocates a VString-sized block and fills it from ai through VString.CopyFrom; the block
        /// belongs to the item until Dispose.
        /// </summary>
        public unsafe ListViewItem_Anim(string name, VString* ai) : base(name)
        {
            m_animInfo = (VString*)Marshal.AllocHGlobal(sizeof(VString));
            VString.CopyFrom(m_animInfo, ai);
        }

        public string GetName()
        {
            return Text;
        }

        public int GetStart()
        {
            return m_start;
        }

        public int GetEnd()
        {
            return m_end;
        }

        public unsafe VString* GetAnimInfo()
        {
            return m_animInfo;
        }

        /// <summary>
        /// For a different pointer, the current contents are destroyed and the same block is
        /// refilled from ai; passing the item's own pointer skips this so the block is not
        /// destroyed before it is read. Start and end are updated either way.
        /// </summary>
        public unsafe void SetAnimInfo(VString* ai, int start, int end)
        {
            if (ai != m_animInfo)
            {
                VString.Destroy(m_animInfo);
                VString.CopyFrom(m_animInfo, ai);
            }
            m_start = start;
            m_end = end;
        }

        /// <summary>
        /// Only the disposing path releases the block, destroying its contents before freeing the
        /// memory. RemoveSelectedAnims disposes every item it removes.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_animInfo != null)
                {
                    VString.Destroy(m_animInfo);
                    Marshal.FreeHGlobal((IntPtr)m_animInfo);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        unsafe private VString* m_animInfo;
        /// <summary>
        /// Zero until SetAnimInfo sets them; close validation requires end not earlier than start.
        /// </summary>
        private int m_start, m_end;
    };


    public partial class AnimListView : ListView
    {
        /// <summary>
        /// Owner-drawn details view with one header-less column sized to the client width; the
        /// selection index and insert marker use -1 for none.
        /// </summary>
        public AnimListView() : base()
        {
            m_currentlySelectedItem = -1;
            m_disableSelChangeCallback = false;
            m_drawInsertLine = -1;
            MinimumSize = new System.Drawing.Size(100, 20);
            Dock = DockStyle.Fill;
            BackColor = System.Drawing.Color.FromArgb(86, 86, 86);
            BorderStyle = BorderStyle.Fixed3D;
            FullRowSelect = true;
            GridLines = false;
            HeaderStyle = ColumnHeaderStyle.None;
            View = System.Windows.Forms.View.Details;
            DoubleBuffered = true;
            MultiSelect = true;
            OwnerDraw = true;
            AllowDrop = true;
            Columns.Add("", ClientSize.Width, HorizontalAlignment.Left);
        }

        /// <summary>
        /// Appends every item's animation info to os through addVStrings, in list order.
        /// </summary>
        public unsafe void CatOptions(VString* os)
        {
            EnumSelectedOptions();
            foreach (ListViewItem_Anim item in Items)
            {
                VGVisionImporterExporter.addVStrings(os, item.GetAnimInfo());
            }
        }

        /// <summary>
        /// Each removed item is disposed, releasing its native info. Afterwards the panel from
        /// FindAnimPanel is emptied and the selection index reset to -1, since the item it showed
        /// may be gone; with no SplitContainer ancestor the index is left unchanged.
        /// </summary>
        public void RemoveSelectedAnims()
        {
            m_disableSelChangeCallback = true;
            foreach (ListViewItem_Anim item in SelectedItems)
            {
                Items.Remove(item);
                item.Dispose();
            }
            TableLayoutPanel animPanel = FindAnimPanel();
            if (animPanel != null)
            {
                animPanel.Controls.Clear();
                m_currentlySelectedItem = -1;
            }
            m_disableSelChangeCallback = false;
        }

        protected override void OnResize(EventArgs e)
        {
            // Keeps the single column as wide as the client area so rows span the full width.
            Columns[0].Width = ClientSize.Width;
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            // Drag data is the SelectedItems collection, offered as a move.
            DoDragDrop(SelectedItems, DragDropEffects.Move);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
        }

        protected override void OnDragLeave(EventArgs e)
        {
            // Repaints and clears the insert marker when a drag leaves the list.
            Invalidate();
            m_drawInsertLine = -1;
        }

        // Perform ownerdraw
        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            e.DrawBackground();
            System.Drawing.Graphics g = e.Graphics;

            // Background color
            System.Drawing.Color background = e.Item.BackColor;
            // Selected rows run from the background lightened by a third to its channels doubled;
            // unselected rows run from the background to it darkened by a third. With the list's
            // 86 grey, selected spans 114 to 172 and unselected 86 to 58.
            if (e.Item.Selected)
            {
                using (System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(e.Bounds,
                    System.Drawing.Color.FromArgb(background.R + background.R / 3, background.G + background.G / 3,
                        background.B + background.B / 3),
                    System.Drawing.Color.FromArgb(background.R << 1, background.G << 1, background.B << 1), 30))
                {
                    g.FillRectangle(brush, e.Bounds);
                }
            }
            else
            {
                using (System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(e.Bounds,
                    background,
                    System.Drawing.Color.FromArgb(background.R - background.R / 3, background.G - background.G / 3,
                        background.B - background.B / 3), 30))
                {
                    g.FillRectangle(brush, e.Bounds);
                }
            }

            // The marker names a gap: 0 draws a green line along the top of the first row, and n
            // draws it near the bottom of row n-1, so 3 marks the bottom of the row with index 2.
            if (m_drawInsertLine != -1)
            {
                if (e.Item.Index == m_drawInsertLine && m_drawInsertLine == 0)
                {
                    // Top of draglist
                    using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(0, 255, 0)))
                    {
                        g.DrawLine(pen, e.Bounds.X, e.Bounds.Y, e.Bounds.Right,
                            e.Bounds.Y);
                    }
                }
                else if (e.Item.Index + 1 == m_drawInsertLine)
                {
                    // Bottom of draglist
                    using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(0, 255, 0)))
                    {
                        g.DrawLine(pen, e.Bounds.X, e.Bounds.Bottom - 2, e.Bounds.Right,
                            e.Bounds.Bottom - 2);
                    }
                }
            }
            // Text is drawn last so it sits over the gradient and marker.
            using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(e.Item.ForeColor))
            {
                g.DrawString(e.Item.Text, e.Item.Font, brush, e.Item.Position);
            }
        }

        // Delete selected(s) with delete/backspace
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Both keys go through RemoveSelectedAnims, so items are disposed and the panel
            // cleared just as with the remove button.
            if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
            {
                RemoveSelectedAnims();
            }
        }

        // Loads target at drag point and set offset
        unsafe private ListViewItem GetDragTargetItem(DragEventArgs e, int* offset)
        {
            // Converts the event's screen point to client coordinates. When no row is under it, a
            // point at or below the top of the last row still targets the last item, so dropping
            // into the empty space below the list lands after it.
            System.Drawing.Point clientPoint = PointToClient(new System.Drawing.Point(e.X, e.Y));
            ListViewItem lvi = GetItemAt(clientPoint.X, clientPoint.Y);
            if (lvi == null)
            {
                ListViewItem item = Items[Items.Count - 1];
                System.Drawing.Rectangle bounds = ClientRectangle;
                bounds.Y = item.Bounds.Y;
                if (bounds.Contains(clientPoint))
                {
                    lvi = item;
                }
            }
            // offset is written only when an item is found: 0 for its upper half, 1 otherwise. A
            // row at Y 40 with height 20 has midpoint 50, so Y 45 gives 0 and Y 50 gives 1.
            if (lvi != null)
            {
                System.Drawing.Rectangle bounds = lvi.Bounds;
                int midpoint = bounds.Height / 2 + bounds.Y;
                *offset = clientPoint.Y < midpoint ? 0 : 1;
            }
            return lvi;
        }

        /// <summary>
        /// Walks up to the nearest SplitContainer ancestor and returns the first control of its
        /// Panel2 as the animation panel, or null when there is no such ancestor.
        /// </summary>
        TableLayoutPanel FindAnimPanel()
        {
            Control parent = Parent;
            TableLayoutPanel animPanel = null;
            if (parent != null)
            {
                while (parent != null && parent.GetType() != typeof(SplitContainer))
                {
                    parent = parent.Parent;
                }
                if (parent != null)
                    animPanel = (TableLayoutPanel)((SplitContainer)parent).Panel2.Controls[0];
            }
            return animPanel;
        }

        private int m_currentlySelectedItem;
        /// <summary>
        /// Set only while RemoveSelectedAnims runs.
        /// </summary>
        private bool m_disableSelChangeCallback;
        private int m_drawInsertLine;
    }
}
