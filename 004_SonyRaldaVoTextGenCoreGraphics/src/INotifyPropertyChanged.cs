namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    /// <summary>
    /// Notifies listeners that a property value has changed.
    /// </summary>
    public interface INotifyPropertyChanged
    {
        /// <summary>
        /// This interface is declared in this namespace with its own delegate type.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Listeners receive the raising object as sender.
    /// </summary>
    public delegate void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e);
}
