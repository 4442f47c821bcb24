using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace FastPrint
{
    /// <summary>
    /// 印刷先選択画面
    /// </summary>
    internal sealed class MainForm : Form
    {
        /// <summary>
        /// 前回の印刷先IDの保存先
        /// </summary>
        private static readonly string LastTargetPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FastPrint", "LastTarget.txt");

        private readonly Bitmap bitmap;
        private readonly PluginLoadResult pluginLoadResult;
        private readonly ComboBox targetComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 320 };
        private readonly Button settingsButton = new Button { Text = "設定", Enabled = false };
        private readonly Button printButton = new Button { Text = "印刷", Enabled = false };

        /// <param name="imagePath">印刷する画像のパス</param>
        public MainForm(string imagePath)
        {
            bitmap = new Bitmap(imagePath);
            Text = "FastPrint - " + Path.GetFileName(imagePath);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            // プリンタ、続いてPluginsフォルダのプラグインを印刷先として並べる
            foreach (string printerName in PrinterSettings.InstalledPrinters)
            {
                targetComboBox.Items.Add(PrintTarget.ForPrinter(printerName));
            }
            pluginLoadResult = new PluginManager().LoadFromDirectory(Path.Combine(Application.StartupPath, "Plugins"));
            foreach (var plugin in pluginLoadResult.Plugins)
            {
                targetComboBox.Items.Add(PrintTarget.ForPlugin(plugin));
            }

            targetComboBox.SelectedIndexChanged += (sender, e) =>
            {
                var target = targetComboBox.SelectedItem as PrintTarget;
                settingsButton.Enabled = target != null && target.HasSettings;
                printButton.Enabled = target != null;
            };
            // 前回の印刷先を選択(無ければ先頭)
            string savedValue = File.Exists(LastTargetPath) ? File.ReadAllText(LastTargetPath) : null;
            var targets = targetComboBox.Items.Cast<PrintTarget>();
            targetComboBox.SelectedItem = targets.FirstOrDefault(target => target.MatchesSavedValue(savedValue)) ?? targets.FirstOrDefault();
            settingsButton.Click += (sender, e) => ((PrintTarget)targetComboBox.SelectedItem).OpenSettings();
            printButton.Click += PrintButton_Click;
            AcceptButton = printButton;

            var layout = new FlowLayoutPanel { AutoSize = true, Padding = new Padding(8) };
            layout.Controls.Add(new Label { Text = "印刷先", AutoSize = true, Anchor = AnchorStyles.Left });
            layout.Controls.Add(targetComboBox);
            layout.Controls.Add(settingsButton);
            layout.Controls.Add(printButton);
            Controls.Add(layout);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (pluginLoadResult.Errors.Count > 0)
            {
                MessageBox.Show(this, string.Join(Environment.NewLine, pluginLoadResult.Errors),
                    "プラグインの読み込みに失敗しました", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// 画像を回転して選択中の印刷先へ印刷し、成功したら印刷先を保存して閉じる
        /// </summary>
        private void PrintButton_Click(object sender, EventArgs e)
        {
            var target = (PrintTarget)targetComboBox.SelectedItem;
            try
            {
                bool printed;
                using (var rotatedBitmap = rotate.rotateBitmap(bitmap))
                {
                    printed = target.Print(rotatedBitmap);
                }
                if (printed)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LastTargetPath));
                    File.WriteAllText(LastTargetPath, target.Id);
                    Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "印刷に失敗しました", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                bitmap.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
