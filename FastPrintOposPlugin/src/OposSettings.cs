using System;
using System.IO;
using System.Xml.Serialization;

namespace FastPrintOposPlugin
{
    /// <summary>
    /// 画像の印刷位置
    /// </summary>
    public enum BitmapAlignment
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// OPOSプラグイン設定クラス
    /// </summary>
    public sealed class OposSettings
    {
        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FastPrint", "OposSettings.xml");

        public string LogicalName { get; set; } = "";

        public int ClaimTimeoutMilliseconds { get; set; } = 1000;

        public BitmapAlignment Alignment { get; set; } = BitmapAlignment.Center;

        /// <summary>
        /// レシートの印字幅(ドット)
        /// </summary>
        public int PrintWidthDots { get; set; } = 512;

        public int FeedLines { get; set; } = 3;

        public bool CutPaper { get; set; } = true;

        public int CutPercentage { get; set; } = 100;

        /// <summary>
        /// 設定を読み込む(ファイルが無ければ既定値)
        /// </summary>
        public static OposSettings Load()
        {
            if (!File.Exists(FilePath))
            {
                return new OposSettings();
            }
            using (var stream = File.OpenRead(FilePath))
            {
                return (OposSettings)new XmlSerializer(typeof(OposSettings)).Deserialize(stream);
            }
        }

        /// <summary>
        /// 設定を保存
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (var stream = File.Create(FilePath))
            {
                new XmlSerializer(typeof(OposSettings)).Serialize(stream, this);
            }
        }
    }
}
