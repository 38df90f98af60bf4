/*
 * Delegate signature for handlers receiving a sender and RulerFormatChangedEventArgs.
 */
namespace Sony.Vegas
{
    public delegate void RulerFormatChangedEventHandler(object sender, RulerFormatChangedEventArgs args);
}
