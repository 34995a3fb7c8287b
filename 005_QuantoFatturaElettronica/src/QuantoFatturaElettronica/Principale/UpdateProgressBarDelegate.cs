/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
using System.Windows;
using System.Windows.Threading;

namespace QuantoFatturaElettronica.Principale
{
    class UpdateProgressBarDelegate
    {
        public UpdateProgressBarDelegate()
        {
        }
    }
}
