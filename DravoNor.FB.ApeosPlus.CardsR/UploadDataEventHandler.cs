/*
 * Defines the handler signature for events that carry upload data.
 */
using System.Windows.Threading;

namespace DravoNor.FB.ApeosPlus.CardsR
{
    /// <summary>
    /// Handlers receive the sender and an UploadDataEventArgs instance.
    /// </summary>
    public delegate void UploadDataEventHandler(object sender, UploadDataEventArgs e);
}
