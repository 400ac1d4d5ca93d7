using System;
using System.Windows.Forms;

namespace ThrottleConfig
{
    /// <summary>
    /// File chooser taking its filter as a comma list of patterns, e.g. "*.exe,*.lnk"; an
    /// empty filter shows every file.
    /// </summary>
    public class OpenFileDialog
    {
        public string Filter = "";
        public string FileName = "";

        public DialogResult ShowDialog()
        {
            using (System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog())
            {
                if (Filter != null && Filter.Length > 0)
                {
                    string patterns = Filter.Replace(',', ';');
                    dlg.Filter = patterns + "|" + patterns;
                }
                dlg.FileName = FileName;
                DialogResult result = dlg.ShowDialog();
                if (result == DialogResult.OK)
                {
                    FileName = dlg.FileName;
                }
                return result;
            }
        }
    }
}
