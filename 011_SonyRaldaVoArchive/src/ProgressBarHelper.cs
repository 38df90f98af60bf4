/*
 * Shows or hides the moving indicator inside a WPF ProgressBar's control template.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;

namespace Sony.RaldaVo.Archive {
	public static class ProgressBarHelper {
		public static void ChangeProgressBarAnimationVisibility(ProgressBar progressBar, bool enable) {
			// Missing or non-UIElement parts are silently skipped.
			var animationElement = GetAnimationElement(progressBar) as UIElement;

			if (animationElement != null) {
				animationElement.Visibility = enable ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Looks up PART_GlowRect first, then Animation, in the applied template; returns null
		/// without a template or when neither name exists.
		/// </summary>
		private static object GetAnimationElement(ProgressBar progressBar) {
			var template = progressBar.Template;

			if (template == null) {
				return null;
			}

			var animation = template.FindName("PART_GlowRect", progressBar);

			if (animation == null) {
				animation = template.FindName("Animation", progressBar);
			}

			return animation;
		}
	}
}
