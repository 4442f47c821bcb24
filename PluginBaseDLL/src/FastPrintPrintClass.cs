/*
 * Abstract printer contract: a name, a bitmap input, printing, and a settings window.
 */
using System.Drawing;

namespace PluginBaseDLL
{
    public abstract class FastPrintPrintClass
    {
        public abstract string Name
        {
            get;
        }
        /// <summary>
        /// Set-only: callers cannot read the bitmap back.
        /// </summary>
        public abstract Bitmap Bitmap
        {
            set;
        }

        public abstract void Print();

        public abstract void SettingWindow();

    }
}
