/*
 * Builds the palette list once, with one entry per resource key, and reads display names from the
 * application resources. Calling SetLanguage again refreshes the names after the language
 * resources change.
 */
using mvvm;
using System.Collections.ObjectModel;
using System.Windows;
using WpfAppTest.Model;

namespace WpfAppTest.ViewModel
{
    /// <summary>
    /// 调色板列表, 顺序与 SDK 的 bMode 一致
    /// </summary>
    public class PaletteViewModel : ViewModelBase
    {
        /// <summary>
        /// The array order sets each entry's Index, and that index also selects the key when names
        /// are looked up.
        /// </summary>
        private static readonly string[] keys = { "PaletteIron", "PaletteRainbow", "PaletteWhiteHot", "PaletteBlackHot", "PaletteLava", "PaletteArctic" };

        public ObservableCollection<PaletteMode> Palettes { get; } = new ObservableCollection<PaletteMode>();

        public PaletteViewModel()
        {
            for (int i = 0; i < keys.Length; i++)
            {
                Palettes.Add(new PaletteMode { Index = i });
            }
            SetLanguage();
        }

        /// <summary>
        /// 按当前语言更新名称
        /// </summary>
        public void SetLanguage()
        {
            foreach (var palette in Palettes)
            {
                // Index is used as the key position, e.g. Index 2 reads "PaletteWhiteHot";
                // FindResource throws when a key is missing from the resources.
                palette.Name = Application.Current.FindResource(keys[palette.Index]).ToString();
            }
        }
    }
}
