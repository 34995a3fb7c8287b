using System;
using System.Windows;

namespace QuantoFatturaElettronica
{
    /// <summary>
    /// Logica di interazione per App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>L'handle della finestra principale, impostato da MainWindow</summary>
        public IntPtr handleApplication;

        private ResourceDictionary currentSkin;

        /// <summary>
        /// Carica la skin e la mette al posto di quella applicata prima
        /// </summary>
        public void ApplySkin(Uri skinUri)
        {
            ResourceDictionary skin = (ResourceDictionary)Application.LoadComponent(skinUri);
            if (currentSkin != null)
                Resources.MergedDictionaries.Remove(currentSkin);
            Resources.MergedDictionaries.Add(skin);
            currentSkin = skin;
        }
    }
}
