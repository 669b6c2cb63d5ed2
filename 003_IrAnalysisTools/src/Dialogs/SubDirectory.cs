/*
 * WinForms dialog that asks for a subfolder name. ShowDialog(parentPath, currentName) fills in the
 * fields and localised texts. OK checks the name and, when it is valid, closes with DirName set,
 * leaving the caller to create or rename the folder.
 */
using IrAnalysisTools.Helpers;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace IrAnalysisTools
{
    /// <summary>
    /// 输入子文件夹名称 (新建/重命名)
    /// </summary>
    public class SubDirectory : Form
    {
        private static SubDirectory instance;
        public static SubDirectory Instance
        {
            // Shared instance, created again whenever the previous one has been disposed.
            get { return instance == null || instance.IsDisposed ? (instance = new SubDirectory()) : instance; }
        }

        private readonly TextBox txtName = new TextBox();
        private readonly Label lblError = new Label { ForeColor = Color.Red };
        private readonly Button btnOK = new Button();
        /// <summary>
        /// Cancel closes the form through its DialogResult. OK has none, so the form stays open
        /// until BtnOK_Click accepts the name.
        /// </summary>
        private readonly Button btnCancel = new Button { DialogResult = DialogResult.Cancel };

        public string DirName { get; private set; }
        public string DirParentPath { get; private set; }

        private SubDirectory()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 112);
            txtName.SetBounds(12, 12, 296, 23);
            lblError.SetBounds(12, 40, 296, 32);
            btnOK.SetBounds(152, 78, 75, 25);
            btnCancel.SetBounds(233, 78, 75, 25);
            btnOK.Click += BtnOK_Click;
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { txtName, lblError, btnOK, btnCancel });
        }

        public DialogResult ShowDialog(string parentPath, string currentName)
        {
            DirParentPath = parentPath;
            txtName.Text = currentName;
            lblError.Text = "";
            // Texts are read from the WPF resources on each call, so a language switch applies the
            // next time the dialog opens.
            Text = Find("FolderName");
            btnOK.Text = Find("OK");
            btnCancel.Text = Find("Cancel");
            return ShowDialog();
        }

        private void BtnOK_Click(object sender, System.EventArgs e)
        {
            // Names are trimmed, so "  a " is checked and returned as "a".
            string name = txtName.Text.Trim();
            // First the name is rejected if empty or containing forbidden characters. Then it is
            // rejected if the folder already exists under the parent. Only then is it accepted.
            if (name.Length == 0 || !RegexHelper.IsFolderName(name))
            {
                lblError.Text = Find("FolderNameError");
            }
            else if (Directory.Exists(Path.Combine(DirParentPath, name)))
            {
                lblError.Text = Find("DirExists");
            }
            else
            {
                // DirName changes only on success; otherwise it keeps the previous value.
                DirName = name;
                DialogResult = DialogResult.OK;
            }
        }

        private static string Find(string key)
        {
            // FindResource throws when the key is missing.
            return System.Windows.Application.Current.FindResource(key).ToString();
        }
    }
}
