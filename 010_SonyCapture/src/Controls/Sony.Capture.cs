/*
 * Toolbar button with its own click event, raised only when a caller invokes PerformButtonClick.
 */
namespace Sony.Capture.Controls {
  public class SpToolBarButton : System.Windows.Forms.ToolBarButton {
    public event System.EventHandler ButtonClick;
    public void PerformButtonClick(object sender, System.EventArgs args) {
      // Raising is skipped when no handler is subscribed, since the event is then null.
      if (null != this.ButtonClick) {
        this.ButtonClick(sender, args);
      }
    }
  }
}
