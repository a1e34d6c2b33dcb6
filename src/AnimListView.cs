using System;
using System.Windows.Forms;

namespace c
{
    public partial class AnimListView
    {
        // Writes the detail panel back into the clip that it shows.
        public unsafe void EnumSelectedOptions()
        {
            if (m_currentlySelectedItem >= 0)
            {
                ListViewItem_Anim item = (ListViewItem_Anim)Items[m_currentlySelectedItem];
                VString info = new VString();
                VString.Set(&info, "anim=" + item.Text + "\n");
                ((ExportOptionsForm)FindForm()).EnumOptions(&info, FindAnimPanel(), "  ");
                string text = VString.Get(&info);
                item.SetAnimInfo(&info, GetFrame(text, "start"), GetFrame(text, "end"));
                VString.Destroy(&info);
            }
        }

        // Adds a clip from its own text: its anim= line and its indented lines.
        public unsafe ListViewItem_Anim AddAnim(string info)
        {
            VString ai = new VString();
            VString.Set(&ai, info);
            ListViewItem_Anim item = new ListViewItem_Anim(info.Substring(5, info.IndexOf('\n') - 5), &ai);
            VString.Destroy(&ai);
            item.SetAnimInfo(item.GetAnimInfo(), GetFrame(info, "start"), GetFrame(info, "end"));
            Items.Add(item);
            return item;
        }

        public void ClearAnims()
        {
            // The shown clip goes with the rest, so nothing is written back.
            m_currentlySelectedItem = -1;
            foreach (ListViewItem_Anim item in Items)
                item.Dispose();
            Items.Clear();
            ShowSelectedAnim();
        }

        static int GetFrame(string info, string name)
        {
            int frame = 0;
            foreach (string line in info.Split('\n'))
            {
                if (line.StartsWith("  " + name + "="))
                    int.TryParse(line.Substring(name.Length + 3), out frame);
            }
            return frame;
        }

        // Draws the first selected clip's lines in the detail panel, or leaves it empty.
        unsafe void ShowSelectedAnim()
        {
            TableLayoutPanel animPanel = FindAnimPanel();
            while (animPanel.Controls.Count > 0)
            {
                animPanel.Controls[0].Dispose();
            }
            m_currentlySelectedItem = -1;
            if (SelectedItems.Count > 0)
            {
                ListViewItem_Anim item = (ListViewItem_Anim)SelectedItems[0];
                string info = VString.Get(item.GetAnimInfo());
                ((ExportOptionsForm)FindForm()).DrawOptions(animPanel,
                    info.Substring(info.IndexOf('\n') + 1).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                m_currentlySelectedItem = item.Index;
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if (!m_disableSelChangeCallback)
            {
                EnumSelectedOptions();
                ShowSelectedAnim();
            }
            base.OnSelectedIndexChanged(e);
        }

        protected override unsafe void OnDragOver(DragEventArgs e)
        {
            int offset;
            ListViewItem target = GetDragTargetItem(e, &offset);
            // The line marks the index that the dragged clips will take.
            m_drawInsertLine = target == null ? -1 : target.Index + offset;
            Invalidate();
        }

        protected override unsafe void OnDragDrop(DragEventArgs e)
        {
            int offset;
            ListViewItem target = GetDragTargetItem(e, &offset);
            m_drawInsertLine = -1;
            if (target != null)
            {
                int index = target.Index + offset;
                ListViewItem shown = m_currentlySelectedItem >= 0 ? Items[m_currentlySelectedItem] : null;
                ListViewItem[] moved = new ListViewItem[SelectedItems.Count];
                SelectedItems.CopyTo(moved, 0);
                // The moved clips stay selected and the detail panel keeps its clip.
                m_disableSelChangeCallback = true;
                foreach (ListViewItem item in moved)
                {
                    // Each clip taken out from before the drop point moves that point up by one.
                    if (item.Index < index)
                        index--;
                    Items.Remove(item);
                }
                foreach (ListViewItem item in moved)
                {
                    Items.Insert(index++, item);
                    item.Selected = true;
                }
                if (shown != null)
                    m_currentlySelectedItem = shown.Index;
                m_disableSelChangeCallback = false;
            }
            Invalidate();
        }
    }
}
