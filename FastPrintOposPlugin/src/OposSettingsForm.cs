using System;
using System.Windows.Forms;

namespace FastPrintOposPlugin
{
    /// <summary>
    /// OPOSプラグイン設定画面
    /// </summary>
    internal sealed class OposSettingsForm : Form
    {
        private readonly OposSettings settings;
        private readonly TextBox logicalNameTextBox = new TextBox { Width = 200 };
        private readonly NumericUpDown claimTimeoutUpDown = new NumericUpDown { Minimum = -1, Maximum = 600000 };
        private readonly ComboBox alignmentComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly NumericUpDown printWidthUpDown = new NumericUpDown { Minimum = 1, Maximum = 4096 };
        private readonly NumericUpDown feedLinesUpDown = new NumericUpDown { Minimum = 0, Maximum = 100 };
        private readonly CheckBox cutPaperCheckBox = new CheckBox { Text = "印刷後に用紙をカットする", AutoSize = true };
        private readonly NumericUpDown cutPercentageUpDown = new NumericUpDown { Minimum = 0, Maximum = 100 };

        public OposSettingsForm(OposSettings settings)
        {
            this.settings = settings;
            Text = "OPOSレシートプリンタ設定";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            // BitmapAlignmentの並び(Left, Center, Right)と同じ順
            alignmentComboBox.Items.AddRange(new object[] { "左", "中央", "右" });
            logicalNameTextBox.Text = settings.LogicalName;
            claimTimeoutUpDown.Value = settings.ClaimTimeoutMilliseconds;
            alignmentComboBox.SelectedIndex = (int)settings.Alignment;
            printWidthUpDown.Value = settings.PrintWidthDots;
            feedLinesUpDown.Value = settings.FeedLines;
            cutPaperCheckBox.Checked = settings.CutPaper;
            cutPercentageUpDown.Value = settings.CutPercentage;

            var okButton = new Button { Text = "OK" };
            var cancelButton = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel };
            okButton.Click += OkButton_Click;
            AcceptButton = okButton;
            CancelButton = cancelButton;

            var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            AddRow(table, "論理デバイス名", logicalNameTextBox);
            AddRow(table, "クレーム待ち時間(ミリ秒)", claimTimeoutUpDown);
            AddRow(table, "印刷位置", alignmentComboBox);
            AddRow(table, "印字幅(ドット)", printWidthUpDown);
            AddRow(table, "紙送り行数", feedLinesUpDown);
            AddRow(table, "用紙カット", cutPaperCheckBox);
            AddRow(table, "カット率(%)", cutPercentageUpDown);
            var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);
            table.Controls.Add(buttons);
            table.SetColumnSpan(buttons, 2);
            Controls.Add(table);
        }

        private static void AddRow(TableLayoutPanel table, string caption, Control field)
        {
            table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(field);
        }

        /// <summary>
        /// 入力内容を設定へ書き込んで保存
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            settings.LogicalName = logicalNameTextBox.Text;
            settings.ClaimTimeoutMilliseconds = (int)claimTimeoutUpDown.Value;
            settings.Alignment = (BitmapAlignment)alignmentComboBox.SelectedIndex;
            settings.PrintWidthDots = (int)printWidthUpDown.Value;
            settings.FeedLines = (int)feedLinesUpDown.Value;
            settings.CutPaper = cutPaperCheckBox.Checked;
            settings.CutPercentage = (int)cutPercentageUpDown.Value;
            settings.Save();
            DialogResult = DialogResult.OK;
        }
    }
}
