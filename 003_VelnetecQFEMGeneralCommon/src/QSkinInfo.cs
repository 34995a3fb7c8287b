/*
 * Holds the data for one skin entry: an id, a description, an internal path, a custom flag and a
 * font size. Only FontSize raises PropertyChanged, so only font size changes are reported to bound
 * listeners. The other properties are plain auto-properties and change silently. ToString returns
 * Description, so a list that shows these objects displays the description text.
 */
using System.Linq;
using System.ComponentModel;

namespace Velnetec.QFEM.General.Common
{
    #region QSkinInfo

    /// <summary>
    /// Informações sobre as skins disponíveis
    /// </summary>
    public class QSkinInfo : INotifyPropertyChanged
    {
        private int fontSize;
        public string Id { get; set; }
        public string Description { get; set; }
        public string InternalPath { get; set; }
        public bool IsCustom { get; set; }
        /// <summary>
        /// Tamanho da fonte
        /// </summary>
        public int FontSize
        {
            get
            {
                return fontSize;
            }
            set
            {
                if (fontSize != value)
                {
                    fontSize = value;
                    // Raised only when the value really differs, so setting the same size twice
                    // produces one notification.
                    RaisePropertyChanged("FontSize");
                }
            }
        }

        public QSkinInfo(string sId, string sDescription, string sInternalPath, bool bIsCustom)
        {
            Id = sId;
            Description = sDescription;
            InternalPath = sInternalPath;
            IsCustom = bIsCustom;
            // Goes through the property, but no handler can be attached yet, so no event is
            // observed.
            FontSize = 12;
        }

        public override string ToString()
        {
            return Description;
        }

        #region INotifyPropertyChanged membres
        /// <summary>
        /// Happens when any properties from this class has been changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise the PropertyChanged event
        /// </summary>
        /// <param name="name">The property name</param>
        protected void RaisePropertyChanged(string name)
        {
            // Copying the delegate to a local keeps the null check and the call on the same list,
            // even if the last subscriber detaches in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion INotifyPropertyChanged membres
    }

    #endregion QSkinInfo
}
