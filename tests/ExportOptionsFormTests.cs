/*
 * Drives the real dialog through its Shown event, acts on controls found by type, name or button
 * text, then compares the text that EnumOptions returns after OK. The tests expect the first
 * preset in sorted order to give DEFAULT_OPTIONS and the second to give the option scale and one
 * clip, Walk. Each test builds its own form, so no state carries between tests.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Xunit;

namespace c
{
    public class ExportOptionsFormTests
    {
        /// <summary>
        /// One row each for a check box, a numeric box and a text box, in file order.
        /// </summary>
        const string DEFAULT_OPTIONS = "exportNormals=true\nmaxBonesPerVertex=4\ntextureFolder=Textures\n";

        // Shows the dialog as the example does, runs the steps once it is up, clicks OK and returns what
        // EnumOptions(VString*) then hands back.
        static unsafe string RunDialog(Action<ExportOptionsForm, AnimListView> steps)
        {
            ExportOptionsForm form = new ExportOptionsForm();
            Exception failure = null;
            form.Shown += delegate
            {
                // An exception left to the dialog's loop would wait for a click.
                try
                {
                    // The list is found by type, depth first.
                    steps(form, (AnimListView)Find(form, c => c is AnimListView));
                }
                catch (Exception e)
                {
                    failure = e;
                }
                // OK is clicked even after a failure, so that ShowDialog returns instead of
                // waiting.
                form.AcceptButton.PerformClick();
            };
            Assert.Equal(DialogResult.OK, form.ShowDialog());
            VString options = new VString();
            // The form is closed but not yet disposed, so its controls can still be read.
            form.EnumOptions(&options);
            string text = VString.Get(&options);
            VString.Destroy(&options);
            form.Dispose();
            // Rethrown after disposal, keeping the step's original stack trace.
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
            return text;
        }

        /// <summary>
        /// Depth first in control order; a control is tested before its children, and null comes
        /// back when nothing matches.
        /// </summary>
        static Control Find(Control parent, Predicate<Control> match)
        {
            foreach (Control c in parent.Controls)
            {
                Control found = match(c) ? c : Find(c, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        static Control Named(Control form, string name)
        {
            // Controls.Find returns an empty array when nothing matches, so indexing it throws.
            return form.Controls.Find(name, true)[0];
        }

        static void Click(Control form, params string[] buttons)
        {
            foreach (string text in buttons)
            {
                ((Button)Find(form, c => c is Button && c.Text == text)).PerformClick();
            }
        }

        /// <summary>
        /// Mirrors the text that a source button gives a new clip.
        /// </summary>
        static string NewClip(string name, int type)
        {
            return "anim=" + name + "\n  type=" + type + "\n  start=0\n  end=0\n  useActiveRange=true\n";
        }

        [Fact]
        public void OpensWithTheFirstPresetDrawnAsRows()
        {
            string text = RunDialog((form, list) =>
            {
                Assert.IsType<CheckBox>(Named(form, "exportNormals"));
                Assert.IsType<NoWheelNumericUpDown>(Named(form, "maxBonesPerVertex"));
                Assert.IsType<TextBox>(Named(form, "textureFolder"));
            });
            Assert.Equal(DEFAULT_OPTIONS, text);
        }

        [Fact]
        public void OkGivesTheEditedValuesAndTheAddedClipsInOrder()
        {
            string text = RunDialog((form, list) =>
            {
                ((CheckBox)Named(form, "exportNormals")).Checked = false;
                ((NumericUpDown)Named(form, "maxBonesPerVertex")).Value = 8;
                Named(form, "textureFolder").Text = "Maps";
                // Bone then Morph give Anim1 with type 0 and Anim2 with type 2.
                Click(form, "Bone", "Morph");
                // The new clip alone is selected and shown, its start and end rows disabled.
                Assert.Equal("Anim2", ((ListViewItem)Assert.Single(list.SelectedItems)).Text);
                // Index 2 is the morph source.
                Assert.Equal(2, ((ComboBox)Named(form, "type")).SelectedIndex);
                Assert.False(Named(form, "end").Parent.Enabled);
            });
            Assert.Equal("exportNormals=false\nmaxBonesPerVertex=8\ntextureFolder=Maps\n" + NewClip("Anim1", 0) +
                NewClip("Anim2", 2), text);
        }

        [Fact]
        public void RemoveTakesOutTheSelectedClipsAndTheirDetails()
        {
            string text = RunDialog((form, list) =>
            {
                Click(form, "Bone", "Muscle", "Morph");
                // Anim3 stays selected from the last click, so Anim1 and Anim3 are both removed
                // and only Anim2 is left.
                list.Items[0].Selected = true;
                Click(form, "Remove");
                Assert.Empty(form.Controls.Find("type", true));
            });
            Assert.Equal(DEFAULT_OPTIONS + NewClip("Anim2", 1), text);
        }

        [Fact]
        public void ChoosingAnotherPresetReplacesRowsClipsAndDetails()
        {
            string text = RunDialog((form, list) =>
            {
                Click(form, "Bone");
                ((ComboBox)Find(form, c => c is NoWheelComboBoxText)).SelectedIndex = 1;
                Assert.Empty(form.Controls.Find("exportNormals", true));
                Assert.Empty(form.Controls.Find("type", true));
            });
            Assert.Equal("scale=2\nanim=Walk\n  type=1\n  start=5\n  end=30\n  useActiveRange=false\n", text);
        }

        [Fact]
        public void SelectingAClipShowsItsDetailsAndKeepsTheirEdits()
        {
            string text = RunDialog((form, list) =>
            {
                ((ComboBox)Find(form, c => c is NoWheelComboBoxText)).SelectedIndex = 1;
                // Walk has useActiveRange=false, so its start row stays enabled.
                list.Items[0].Selected = true;
                Assert.True(Named(form, "start").Parent.Enabled);
                ((NumericUpDown)Named(form, "end")).Value = 40;
                // Deselecting writes the detail panel back into the clip.
                list.Items[0].Selected = false;
                Assert.Equal(40, ((ListViewItem_Anim)list.Items[0]).GetEnd());
            });
            Assert.Equal("scale=2\nanim=Walk\n  type=1\n  start=5\n  end=40\n  useActiveRange=false\n", text);
        }

        [Fact]
        public void DroppingClipsMovesThemInOrderAndKeepsTheShownClip()
        {
            string text = RunDialog((form, list) =>
            {
                Click(form, "Bone", "Muscle", "Morph");
                list.Items[0].Selected = true;
                // Dropped on the lower half of the second clip, the first and third go after it.
                Rectangle target = list.Items[1].Bounds;
                Point drop = list.PointToScreen(new Point(target.X + 1, target.Bottom - 2));
                // OnDragDrop is called through reflection, with no real drag. The drop index
                // starts at 2. Anim1, at 0, lowers it to 1, while Anim3, now at 1, does not.
                // Reinserting at 1 and 2 gives the order Anim2, Anim1, Anim3.
                typeof(AnimListView).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list,
                    new object[] { new DragEventArgs(null, 0, drop.X, drop.Y, DragDropEffects.Move, DragDropEffects.Move) });
                Assert.Equal(2, list.SelectedItems.Count);
                // The detail panel still shows the first clip, and its edit reaches that clip.
                ((NumericUpDown)Named(form, "end")).Value = 7;
            });
            Assert.Equal(DEFAULT_OPTIONS + NewClip("Anim2", 1) + NewClip("Anim1", 0).Replace("end=0", "end=7") +
                NewClip("Anim3", 2), text);
        }
    }
}
