/*
 * Folder picker for WinForms that a WPF window can own through its raw window handle.
 */
using System;
using System.Windows.Forms;

namespace IrAnalysisTools
{
    public static class WindowsHelper
    {
        /// <summary>
        /// 选择文件夹, 以窗口句柄为所有者
        /// </summary>
        public class FolderBrowserDialog
        {
            public string DirectoryPath { get; set; }

            public DialogResult ShowDialog(IntPtr owner)
            {
                // The dialog starts at the last chosen path, or with no selection when none is
                // set.
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = DirectoryPath ?? "" })
                {
                    // Owner wraps the handle as an IWin32Window, which is what the WinForms dialog
                    // needs.
                    DialogResult result = dialog.ShowDialog(new Owner { Handle = owner });
                    // DirectoryPath changes only when the user confirms.
                    if (result == DialogResult.OK)
                    {
                        DirectoryPath = dialog.SelectedPath;
                    }
                    return result;
                }
            }

            private class Owner : IWin32Window
            {
                public IntPtr Handle { get; set; }
            }
        }
    }
}
