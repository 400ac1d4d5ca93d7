/*
 * Lets the owner fill a checked list with Add before showing the form. The Up and Down buttons
 * move the selected entry one place, and the Ok and Cancel menu items set DialogResult, which
 * closes the modal form. Value is built from the list each time it is read, so it follows the
 * order and ticks left at that moment.
 */
using System;
using System.Windows.Forms;

namespace ThrottleControls.Dialog
{
    /// <summary>
    /// Lets the user tick entries and put them in order; Value is the ticked entries in list
    /// order, comma separated.
    /// </summary>
    public class OrderListDialog : Form
    {
        private CheckedListBox list = new CheckedListBox();

        public OrderListDialog()
        {
            Button up = new Button(), down = new Button();
            up.Text = "Up";
            down.Text = "Down";
            up.Dock = DockStyle.Bottom;
            down.Dock = DockStyle.Bottom;
            up.Click += new EventHandler(up_Click);
            down.Click += new EventHandler(down_Click);
            list.Dock = DockStyle.Fill;
            list.CheckOnClick = true;
            Controls.Add(list);
            Controls.Add(down);
            Controls.Add(up);

            MainMenu mainMenu1 = new MainMenu();
            mainMenu1.MenuItems.Add(new MenuItem("Ok", new EventHandler(ok_Click)));
            mainMenu1.MenuItems.Add(new MenuItem("Cancel", new EventHandler(cancel_Click)));
            Menu = mainMenu1;
            Text = "Order";
            ClientSize = new System.Drawing.Size(240, 268);
        }

        public void Add(string s, bool check)
        {
            list.Items.Add(s, check);
        }

        public string Value
        {
            get
            {
                string s = "";
                for (int i = 0; i < list.Items.Count; i++)
                {
                    if (list.GetItemChecked(i))
                    {
                        // The comma goes only between entries: with A and C ticked and B not, the
                        // result is "A,C", and nothing ticked gives an empty string.
                        s += (s.Length > 0 ? "," : "") + list.Items[i];
                    }
                }
                return s;
            }
        }

        private void MoveSelected(int d)
        {
            int i = list.SelectedIndex;
            // No selection, or a move past either end, does nothing; e.g. the first entry moved up
            // gives index -1 and returns.
            if (i < 0 || i + d < 0 || i + d >= list.Items.Count) return;
            object o = list.Items[i];
            // The tick is read before RemoveAt, which drops it, and is set again at the new index:
            // with A, B, C and B selected, Down gives A, C, B.
            bool c = list.GetItemChecked(i);
            list.Items.RemoveAt(i);
            list.Items.Insert(i + d, o);
            list.SetItemChecked(i + d, c);
            list.SelectedIndex = i + d;
        }

        private void up_Click(object sender, EventArgs e)
        {
            MoveSelected(-1);
        }

        private void down_Click(object sender, EventArgs e)
        {
            MoveSelected(1);
        }

        private void ok_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        private void cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
    }
}
