/*
 * One palette entry: a fixed index and a display name that raises change notification only when
 * the new name differs from the old one.
 */
using mvvm;

namespace WpfAppTest.Model
{
    /// <summary>
    /// 调色板: Index 0..5 对应 SDK 的 bMode 1..6
    /// </summary>
    public class PaletteMode : ViewModelBase
    {
        /// <summary>
        /// Index raises no change notification; only Name does.
        /// </summary>
        public int Index { get; set; }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
    }
}
