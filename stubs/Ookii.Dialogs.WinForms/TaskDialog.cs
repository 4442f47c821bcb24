// Stand-in for Ookii.Dialogs.WinForms, which no registry here serves and whose TaskDialog calls
// comctl32 (missing under Mono). It holds only what FastPrint's BmpPrint calls, and shows the
// task dialog as a plain modal Windows Forms dialog.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Ookii.Dialogs.WinForms
{
    public enum TaskDialogButtonStyle
    {
        CommandLinks
    }

    public enum TaskDialogIcon
    {
        Error
    }

    public class TaskDialogButton
    {
        public TaskDialogButton(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class TaskDialog : IDisposable
    {
        public string WindowTitle { get; set; }

        public string MainInstruction { get; set; }

        public string Content { get; set; }

        public TaskDialogButtonStyle ButtonStyle { get; set; }

        public TaskDialogIcon MainIcon { get; set; }

        public string ExpandedInformation { get; set; }

        public Collection<TaskDialogButton> Buttons { get; } = new Collection<TaskDialogButton>();

        /// <summary>
        /// ダイアログを表示し、押されたボタンを返す(ボタン以外で閉じた場合はnull)
        /// </summary>
        public TaskDialogButton ShowDialog()
        {
            TaskDialogButton clicked = null;
            using (var form = new Form())
            {
                form.Text = WindowTitle;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ClientSize = new Size(480, 0);

                var layout = new FlowLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    FlowDirection = FlowDirection.TopDown,
                    WrapContents = false,
                    AutoSize = true,
                    Padding = new Padding(12)
                };
                var icon = new PictureBox { Image = SystemIcons.Error.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize };
                var instruction = new Label { Text = MainInstruction, AutoSize = true, Font = new Font(form.Font.FontFamily, 12f, FontStyle.Bold) };
                var content = new Label { Text = Content, AutoSize = true, MaximumSize = new Size(450, 0) };
                var details = new TextBox
                {
                    Text = ExpandedInformation,
                    Multiline = true,
                    ReadOnly = true,
                    ScrollBars = ScrollBars.Both,
                    WordWrap = false,
                    TabStop = false,
                    Size = new Size(450, 100)
                };
                layout.Controls.AddRange(new Control[] { icon, instruction, content, details });
                foreach (var button in Buttons)
                {
                    var command = new Button { Text = button.Text, Size = new Size(450, 32), TextAlign = ContentAlignment.MiddleLeft };
                    command.Click += (sender, e) =>
                    {
                        clicked = button;
                        form.Close();
                    };
                    layout.Controls.Add(command);
                }
                form.Controls.Add(layout);
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                form.ShowDialog();
            }
            return clicked;
        }

        public void Dispose()
        {
        }
    }
}
