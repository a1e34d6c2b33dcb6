/*
 * Builds the export dialog in code: a preset box, then a scrolling options view with one row per
 * option, and a split clip section below the rows. The clip section has the clip list with its
 * source buttons above a detail panel. LoadOptionsAndRedrawGUI splits a preset file into option
 * lines and clip blocks, draws the rows again through DrawOptions and refills the list.
 * EnumOptions walks the same control tree back into name=value text. The clip section must stay
 * the view's last control, because the reload keeps only that control and puts the new rows before
 * it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace c
{
    public partial class ExportOptionsForm
    {
        /// <summary>
        /// LoadOptionsAndRedrawGUI uses this name to find the view among the form's direct
        /// controls.
        /// </summary>
        private const string OPTIONS_VIEW_NAME = "optionsView";

        /// <summary>
        /// Controls sit at fixed pixel bounds. The options view is a top-down column that does not
        /// wrap, so its controls stack in the order they were added.
        /// </summary>
        void InitializeComponent()
        {
            Text = "Export Options";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(480, 560);
            NoWheelComboBoxText presets = new NoWheelComboBoxText();
            presets.DropDownStyle = ComboBoxStyle.DropDownList;
            presets.SetBounds(8, 8, 376, 24);
            Controls.Add(presets);
            AddButton(this, "Import…", ImportExportConfigPreset).SetBounds(392, 7, 80, 26);

            FlowLayoutPanel optionsView = new FlowLayoutPanel();
            optionsView.Name = OPTIONS_VIEW_NAME;
            optionsView.FlowDirection = FlowDirection.TopDown;
            optionsView.WrapContents = false;
            optionsView.AutoScroll = true;
            optionsView.SetBounds(8, 40, 464, 472);
            Controls.Add(optionsView);
            SplitContainer clips = new SplitContainer();
            clips.Orientation = Orientation.Horizontal;
            clips.Size = new Size(440, 360);
            optionsView.Controls.Add(clips);
            TableLayoutPanel listPanel = new TableLayoutPanel();
            listPanel.Dock = DockStyle.Fill;
            listPanel.ColumnCount = 4;
            listPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            listPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            m_animListView = new AnimListView();
            listPanel.Controls.Add(m_animListView, 0, 0);
            listPanel.SetColumnSpan(m_animListView, 4);
            AddButton(listPanel, "Bone", AddNewAnim_Source_Bone);
            AddButton(listPanel, "Muscle", AddNewAnim_Source_Muscle);
            AddButton(listPanel, "Morph", AddNewAnim_Source_Morph);
            AddButton(listPanel, "Remove", RemoveAnim);
            clips.Panel1.Controls.Add(listPanel);
            TableLayoutPanel animPanel = new TableLayoutPanel();
            animPanel.Dock = DockStyle.Fill;
            animPanel.AutoScroll = true;
            clips.Panel2.Controls.Add(animPanel);

            Button ok = AddButton(this, "OK", null);
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(312, 524, 76, 28);
            Button cancel = AddButton(this, "Cancel", null);
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(396, 524, 76, 28);
            AcceptButton = ok;
            CancelButton = cancel;
            FormClosing += ValidateOnFormClose;

            // Selecting the first preset loads it, so it comes last, once all that it draws into exists.
            // The presets lie beside the library where it was installed, which a host that shadow-copies
            // its plug-ins tells by CodeBase alone.
            presets.SelectedIndexChanged += SwitchExportConfigPreset;
            string library = new Uri(typeof(ExportOptionsForm).Assembly.CodeBase).LocalPath;
            string[] files = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(library), "Presets"), "*.exp.cfg");
            Array.Sort(files);
            foreach (string file in files)
            {
                presets.Items.Add(new PresetNameAndPath(Path.GetFileName(file).Replace(".exp.cfg", ""), file));
            }
            if (files.Length > 0)
                presets.SelectedIndex = 0;
        }

        /// <summary>
        /// A null handler adds nothing, as with OK and Cancel, whose DialogResult closes the
        /// dialog. In the four-column list panel, the list spans row 0, so the four source and
        /// Remove buttons fill row 1 in the order they are added.
        /// </summary>
        Button AddButton(Control parent, string text, EventHandler click)
        {
            Button b = new Button();
            b.Text = text;
            b.Click += click;
            parent.Controls.Add(b);
            return b;
        }

        /// <summary>
        /// Walks p's controls in order. The list writes its own clips through CatOptions, and
        /// SplitContainer is tested before Panel because it is not a Panel itself. Labels keep an
        /// empty Name, so they are skipped.
        /// </summary>
        unsafe public void EnumOptions(VString* optionsString, Panel p, System.String indent, bool inAnimSection)
        {
            foreach (Control c in p.Controls)
            {
                if (c is AnimListView)
                {
                    ((AnimListView)c).CatOptions(optionsString);
                }
                else if (c is SplitContainer)
                {
                    // The detail panel shows one of the list's clips, so in the clip section only
                    // the clips are written.
                    EnumOptions(optionsString, ((SplitContainer)c).Panel1, indent, true);
                    EnumOptions(optionsString, ((SplitContainer)c).Panel2, indent, true);
                }
                else if (c is Panel)
                {
                    // Rows, the options view and split halves are all Panels, so the walk reaches
                    // each value control through its row.
                    EnumOptions(optionsString, (Panel)c, indent, inAnimSection);
                }
                else if (!inAnimSection && c.Name != "")
                {
                    // A check box gives true or false, a numeric box its value truncated to int,
                    // an index combo its selected index, and any other control its Text. For
                    // example, maxBonesPerVertex at 8 with no indent gives maxBonesPerVertex=8
                    // followed by a newline.
                    string value = c is CheckBox ? (((CheckBox)c).Checked ? "true" : "false")
                        : c is NumericUpDown ? ((int)((NumericUpDown)c).Value).ToString()
                        : c is NoWheelComboBoxIndex ? ((ComboBox)c).SelectedIndex.ToString() : c.Text;
                    VString line = new VString();
                    VString.Set(&line, indent + c.Name + "=" + value + "\n");
                    // Appends the line to the text gathered so far; the temporary line is freed
                    // right after.
                    VGVisionImporterExporter.addVStrings(optionsString, &line);
                    VString.Destroy(&line);
                }
            }
        }

        /// <summary>
        /// An anim= line opens a clip block, and later two-space-indented lines join the latest
        /// block. Other lines that contain = become options, and lines without = are dropped. For
        /// example, scale=2, anim=Walk and "  type=1" give the options [scale=2] and one clip
        /// "anim=Walk\n  type=1\n".
        /// </summary>
        void LoadOptionsAndRedrawGUI(string path)
        {
            List<string> options = new List<string>();
            List<string> anims = new List<string>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.StartsWith("anim="))
                    anims.Add(line + "\n");
                else if (line.StartsWith("  ") && anims.Count > 0)
                    anims[anims.Count - 1] += line + "\n";
                else if (line.Contains("="))
                    options.Add(line);
            }
            // The clip section, the view's last control, stays; the rows before it are drawn anew.
            Panel optionsView = (Panel)Controls.Find(OPTIONS_VIEW_NAME, false)[0];
            Control clips = optionsView.Controls[optionsView.Controls.Count - 1];
            while (optionsView.Controls.Count > 1)
            {
                optionsView.Controls[0].Dispose();
            }
            // Taken out and added back after the new rows so that it stays last.
            optionsView.Controls.Remove(clips);
            DrawOptions(optionsView, options);
            optionsView.Controls.Add(clips);
            AnimListView lv = (AnimListView)m_animListView;
            // ClearAnims drops the shown clip without writing the detail panel back, so old edits
            // cannot leak into the new clips.
            lv.ClearAnims();
            foreach (string anim in anims)
            {
                lv.AddAnim(anim);
            }
        }

        // Draws each name=value line as a row: a label, then a value control named after the option.
        public void DrawOptions(Control parent, IEnumerable<string> lines)
        {
            foreach (string line in lines)
            {
                // The name is trimmed, so indented clip lines such as "  start=0" give start. The
                // value is everything after the first =, left untrimmed.
                string name = line.Substring(0, line.IndexOf('=')).Trim();
                string value = line.Substring(line.IndexOf('=') + 1);
                int number;
                Control valueControl;
                // The checks run in order: type, then the exact words true or false, then
                // integers, then anything else as text. exportNormals=true gives a check box,
                // maxBonesPerVertex=4 a numeric box and textureFolder=Textures a text box. For
                // type, int.Parse throws on a non-numeric value.
                if (name == "type")
                {
                    NoWheelComboBoxIndex types = new NoWheelComboBoxIndex();
                    types.DropDownStyle = ComboBoxStyle.DropDownList;
                    types.Items.AddRange(Enum.GetNames(typeof(VExporterOptions.AnimInfo.Type)));
                    types.SelectedIndex = int.Parse(value);
                    valueControl = types;
                }
                else if (value == "true" || value == "false")
                {
                    CheckBox box = new CheckBox();
                    box.Checked = value == "true";
                    box.CheckedChanged += OnCheckBoxChange;
                    valueControl = box;
                }
                else if (int.TryParse(value, out number))
                {
                    NoWheelNumericUpDown frame = new NoWheelNumericUpDown();
                    // A NumericUpDown defaults to the range 0 to 100 and throws outside it, so the
                    // range is widened to let any parsed int, such as -5, be set.
                    frame.Minimum = int.MinValue;
                    frame.Maximum = int.MaxValue;
                    frame.Value = number;
                    valueControl = frame;
                }
                else
                {
                    valueControl = new TextBox();
                    valueControl.Text = value;
                }
                valueControl.Name = name;
                valueControl.Width = 200;
                Label label = new Label();
                label.Text = name;
                label.Width = 180;
                TableLayoutPanel row = new TableLayoutPanel();
                row.ColumnCount = 2;
                row.AutoSize = true;
                row.Controls.Add(label);
                row.Controls.Add(valueControl);
                parent.Controls.Add(row);
            }
            // A clip drawn with useActiveRange=true shows its start and end rows disabled.
            foreach (Control box in parent.Controls.Find("useActiveRange", true))
            {
                // Runs the check box handler once so the drawn state applies without a click; the
                // search covers every descendant of parent.
                OnCheckBoxChange(box, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The name comes from the list count plus one, so with two clips the new one is Anim3. The
        /// type is written as its enum number with a zero range. Clearing the selection first
        /// leaves the new clip alone selected, which draws its details.
        /// </summary>
        void AddNewAnim_Source(Button sender, VExporterOptions.AnimInfo.Type type)
        {
            // The source buttons sit beside the list, as RemoveAnim expects of its button too.
            AnimListView lv = (AnimListView)((TableLayoutPanel)sender.Parent).Controls[0];
            ListViewItem_Anim item = lv.AddAnim("anim=Anim" + (lv.Items.Count + 1) + "\n  type=" + (int)type +
                "\n  start=0\n  end=0\n  useActiveRange=true\n");
            lv.SelectedItems.Clear();
            item.Selected = true;
        }
    };

    /// <summary>
    /// Pairs a preset's display name with its file path for the presets box.
    /// </summary>
    public class PresetNameAndPath
    {
        public PresetNameAndPath(string name, string path)
        {
            m_name = name;
            m_path = path;
        }

        public string GetPath()
        {
            return m_path;
        }

        // The presets box shows an item by its ToString.
        public override string ToString()
        {
            return m_name;
        }

        private string m_name;
        private string m_path;
    };
}
