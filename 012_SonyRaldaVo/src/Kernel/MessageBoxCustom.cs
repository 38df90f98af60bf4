namespace Sony.RaldaVo.Kernel
{
	using System;
	using System.Windows.Forms;
	using Sony.RaldaVo.Tools;	// For NativeWin32

	/// <summary>
	/// A Custom implementation of .Net Framework message box with additional customization.
	/// </summary>
	/// <remarks>All methods in <see langword="MessageBoxCustom"/> are static.</remarks>
	public class MessageBoxCustom
	{
        #region Show Methods
        /// <summary>
		/// Displays a message box with a specified text and returns a result.
		/// </summary>
		/// <param name="owner">Any object that implements IWin32Window that represents the top-level window that will own the modal dialog box.</param>
		/// <param name="text">The text to display in the dialog box.</param>
		/// <returns>One of the <see cref="MessageBoxCustomResult"/> values.</returns>
		/// <remarks>
		/// The dialog box returns a value that indicates the button the user clicked.
		/// </remarks>
		public static MessageBoxCustomResult Show(IWin32Window owner, string text)
		{
			// The caption comes from the localized "MessageBoxCustom.DefaultTitle" string. If that
			// key is missing, ResourceFactory returns the key itself as the title.
			using (MessageBoxCustomForm f = new MessageBoxCustomForm(text, ResourceFactory.GetInstance().GetString("MessageBoxCustom.DefaultTitle"), MessageBoxCustomButtons.OK, MessageBoxCustomIcon.None))
			{
				// owner is dereferenced without a check, so it must not be null. With no real
				// owner window to stay in front of, the dialog is made topmost so it is not left
				// behind other windows.
				if (owner.Handle == System.IntPtr.Zero)
				{
                    f.TopMost = true;
				}

				// Focus is captured before the modal loop so it can be handed back to the same
				// control once the dialog closes.
				System.IntPtr focusedHWnd = NativeWin32.GetFocus();
				f.ShowDialog(owner);
				// The saved window may have been destroyed while the dialog was open, so IsWindow
				// is checked before focus is restored.
				if (focusedHWnd != System.IntPtr.Zero && NativeWin32.IsWindow(focusedHWnd) == true)
				{
					NativeWin32.SetFocus(focusedHWnd);
				}
				// Read after ShowDialog returns but before the using block disposes the form.
				return f.MessageBoxCustomResult;
			}
		}

		/// <summary>
		/// Displays a message box with a specified text and caption,
		/// and returns a result.
		/// </summary>
		/// <param name="owner">Any object that implements IWin32Window that represents the top-level window that will own the modal dialog box.</param>
		/// <param name="text">The text to display in the dialog box.</param>
		/// <param name="caption">The text to display in the title bar of the dialog box.</param>
		/// <returns>One of the <see cref="MessageBoxCustomResult"/> values.</returns>
		/// <remarks>
		/// The dialog box returns a value that indicates the button the
		/// user clicked.
		/// </remarks>
		public static MessageBoxCustomResult Show(IWin32Window owner, string text, string caption)
		{
			// Same sequence as the text-only overload, but with the caller's caption instead of
			// the localized default.
			using (MessageBoxCustomForm f = new MessageBoxCustomForm(text, caption, MessageBoxCustomButtons.OK, MessageBoxCustomIcon.None))
			{
				if (owner.Handle == System.IntPtr.Zero)
				{
					f.TopMost = true;
				}

				System.IntPtr focusedHWnd = NativeWin32.GetFocus();
				f.ShowDialog(owner);
				if (focusedHWnd != System.IntPtr.Zero && NativeWin32.IsWindow(focusedHWnd) == true)
				{
					NativeWin32.SetFocus(focusedHWnd);
				}
				return f.MessageBoxCustomResult;
			}
		}

		/// <summary>
		/// Displays a message box with a specified text, caption, and
		/// buttons, and returns a result.
		/// </summary>
		/// <param name="owner">Any object that implements IWin32Window that represents the top-level window that will own the modal dialog box.</param>
		/// <param name="text">The text to display in the dialog box.</param>
		/// <param name="caption">The text to display in the title bar of the dialog box.</param>
		/// <param name="buttons">One of the <see cref="MessageBoxCustomButtons"/> values that specifies which buttons to display in the message box.</param>
		/// <returns>One of the <see cref="MessageBoxCustomResult"/> values.</returns>
		/// <remarks>
		/// The dialog box returns a value that indicates the button the
		/// user clicked.
		/// </remarks>
		public static MessageBoxCustomResult Show(IWin32Window owner, string text, string caption, MessageBoxCustomButtons buttons)
		{
			// Same sequence again; only the button set differs.
			using (MessageBoxCustomForm f = new MessageBoxCustomForm(text, caption, buttons, MessageBoxCustomIcon.None))
			{
				if (owner.Handle == System.IntPtr.Zero)
				{
					f.TopMost = true;
				}

				System.IntPtr focusedHWnd = NativeWin32.GetFocus();
				f.ShowDialog(owner);
				if (focusedHWnd != System.IntPtr.Zero && NativeWin32.IsWindow(focusedHWnd) == true)
				{
					NativeWin32.SetFocus(focusedHWnd);
				}
				return f.MessageBoxCustomResult;
			}
		}

		/// <summary>
		/// Displays a message box with a specified text, caption, buttons, and
		/// icon, and returns a result.
		/// </summary>
		/// <param name="owner">Any object that implements IWin32Window that represents the top-level window that will own the modal dialog box.</param>
		/// <param name="text">The text to display in the dialog box.</param>
		/// <param name="caption">The text to display in the title bar of the dialog box.</param>
		/// <param name="buttons">One of the <see cref="MessageBoxCustomButtons"/> values that specifies which buttons to display in the dialog box.</param>
		/// <param name="icon">One of the <see cref="MessageBoxCustomIcon"/> values that specifies which icon to display in the dialog box.</param>
		/// <returns>One of the <see cref="MessageBoxCustomResult"/> values.</returns>
		/// <remarks>
		/// The dialog box returns a value that indicates the button the
		/// user clicked.
		/// </remarks>
		public static MessageBoxCustomResult Show(IWin32Window owner, string text, string caption, MessageBoxCustomButtons buttons, MessageBoxCustomIcon icon)
		{
			// Same sequence; the icon is passed to the form constructor.
			using (MessageBoxCustomForm f = new MessageBoxCustomForm(text, caption, buttons, icon))
			{
				if (owner.Handle == System.IntPtr.Zero)
				{
					f.TopMost = true;
				}

				System.IntPtr focusedHWnd = NativeWin32.GetFocus();
				f.ShowDialog(owner);
				if (focusedHWnd != System.IntPtr.Zero && NativeWin32.IsWindow(focusedHWnd) == true)
				{
					NativeWin32.SetFocus(focusedHWnd);
				}
				return f.MessageBoxCustomResult;
			}
		}

		/// <summary>
		/// Displays a message box with the specified text, caption, buttons,
		/// and icon, and returns a result.
		/// </summary>
		/// <param name="owner">Any object that implements IWin32Window that represents the top-level window that will own the modal dialog box.</param>
		/// <param name="text">The text to display in the dialog box.</param>
		/// <param name="caption">The text to display in the title bar of the dialog box.</param>
		/// <param name="buttons">One of the <see cref="MessageBoxCustomButtons"/> values that specifies which buttons to display in the dialog box.</param>
		/// <param name="icon">One of the <see cref="MessageBoxCustomIcon"/> values that specifies which icon to display in the dialog box.</param>
		/// <param name="defaultButton">One of the <see cref="MessageBoxCustomDefaultButton"/>  values that specifies the default button for the dialog box.</param>
		/// <returns>One of the <see cref="MessageBoxCustomResult"/> values.</returns>
		/// <remarks>
		/// The dialog box returns a value that indicates the button
		/// clicked.
		/// </remarks>
		public static MessageBoxCustomResult Show(IWin32Window owner, string text, string caption, MessageBoxCustomButtons buttons, MessageBoxCustomIcon icon, MessageBoxCustomDefaultButton defaultButton)
		{
			using (MessageBoxCustomForm f = new MessageBoxCustomForm(text, caption, buttons, icon))
			{
				// Applied before ShowDialog so the chosen button is already the default when the
				// dialog first appears.
				f.SetDefaultButton(defaultButton);

				if (owner.Handle == System.IntPtr.Zero)
				{
					f.TopMost = true;
				}

				System.IntPtr focusedHWnd = NativeWin32.GetFocus();
				f.ShowDialog(owner);
				if (focusedHWnd != System.IntPtr.Zero && NativeWin32.IsWindow(focusedHWnd) == true)
				{
					NativeWin32.SetFocus(focusedHWnd);
				}
				return f.MessageBoxCustomResult;
			}
		}

		/// <summary>
		/// Displays a message box with the specified text, caption, buttons,
		/// and icon, and returns a result.
		/// </summary>
		/// <param name="owner">Any object that implements IWin32Window that represents the top-level window that will own the modal dialog box.</param>
		/// <param name="text">The text to display in the dialog box.</param>
		/// <param name="caption">The text to display in the title bar of the dialog box.</param>
		/// <param name="buttons">One of the <see cref="MessageBoxCustomButtons"/> values that specifies which buttons to display in the dialog box.</param>
		/// <param name="icon">One of the <see cref="MessageBoxCustomIcon"/> values that specifies which icon to display in the dialog box.</param>
		/// <param name="defaultButton">One of the <see cref="MessageBoxCustomDefaultButton"/>  values that specifies the default button for the dialog box.</param>
		/// <param name="options">One of the <see cref="MessageBoxOptions"/>  values that specifies which display and association options will be used for the dialog box.</param>
		/// <returns>One of the <see cref="MessageBoxCustomResult"/> values.</returns>
		/// <remarks>
		/// The dialog box returns a value that indicates the button
		/// clicked.
		/// </remarks>
		public static MessageBoxCustomResult Show(IWin32Window owner, string text, string caption, MessageBoxCustomButtons buttons, MessageBoxCustomIcon icon, MessageBoxCustomDefaultButton defaultButton, MessageBoxOptions options)
		{
			using (MessageBoxCustomForm f = new MessageBoxCustomForm(text, caption, buttons, icon))
			{
				f.SetDefaultButton(defaultButton);
				// Options are applied to the form before it is shown, just like the default
				// button.
				f.SetOptions(options);

				if (owner.Handle == System.IntPtr.Zero)
				{
					f.TopMost = true;
				}

				System.IntPtr focusedHWnd = NativeWin32.GetFocus();
				f.ShowDialog(owner);
				if (focusedHWnd != System.IntPtr.Zero && NativeWin32.IsWindow(focusedHWnd) == true)
				{
					NativeWin32.SetFocus(focusedHWnd);
				}
				return f.MessageBoxCustomResult;
			}
		}

		/// <summary>
		/// Displays a message box with a specified title, text, caption, checkbox, buttons, icon, and mode and returns a result.
		/// </summary>
		/// <param name="owner">Any object that implements IWin32Window that represents the top-level window that will own the modal dialog box.</param>
		/// <param name="text">The text to display in the dialog box.</param>
		/// <param name="caption">The text to display in the title bar of the dialog box.</param>
		/// <param name="detail">The detail info is displayed in the dialog box, typically string</param>
		/// <param name="checkbox">An optional string to display next to a checkbox that appears with the message. If null (empty string), no checkbox will appear.</param>
		/// <param name="fChecked">Indicates whether the checkbox should be checked or unchecked on entry, and the state of the checkbox upon return.</param>
		/// <param name="buttons">One of the <see cref="MessageBoxCustomButtons"/> values that specifies which buttons to display in the dialog box.</param>
		/// <param name="icon">One of the <see cref="MessageBoxCustomIcon"/> values that specifies which icon to display in the dialog box.</param>
		/// <param name="mode">One of the <see cref="MessageBoxCustomMode"/> values that specifies the style of the message box.</param>
		/// <returns>One of the <see cref="MessageBoxCustomResult"/> values.</returns>
		/// <remarks>
		/// The state of the checkbox upon return from this method is given in <paramref name="fChecked"/>.
		/// The dialog box returns a value that indicates the button
		/// clicked.
		/// </remarks>
		public static MessageBoxCustomResult Show(IWin32Window owner, string text, string caption, string detail, string checkbox, ref bool fChecked, 
									MessageBoxCustomButtons buttons, MessageBoxCustomIcon icon, MessageBoxCustomMode mode)
		{
			// Detail, checkbox text and mode all go to the form constructor; nothing about them is
			// set after construction.
			using (MessageBoxCustomForm f = new MessageBoxCustomForm(text, caption, detail, checkbox, buttons, icon, mode))
			{
				// Seeds the checkbox from the caller's value before the dialog is shown.
				f.Checked = fChecked;

				if (owner.Handle == System.IntPtr.Zero)
				{
					f.TopMost = true;
				}

				System.IntPtr focusedHWnd = NativeWin32.GetFocus();
				f.ShowDialog(owner);
				if (focusedHWnd != System.IntPtr.Zero && NativeWin32.IsWindow(focusedHWnd) == true)
				{
					NativeWin32.SetFocus(focusedHWnd);
				}

				// Written back only after the dialog has closed. The caller gets the final
				// checkbox state whichever button was pressed.
				fChecked = f.Checked;
				return f.MessageBoxCustomResult;
			}
		}

		/// <summary>
		/// Displays a message box with the specified title, text, caption, detail, buttons, and icon, and returns a result.
		/// </summary>
		/// <param name="owner">Any object that implements <see langword="IWin32Window"/> that represents the top-level window that will own the modal dialog box.</param>
		/// <param name="text">The text to display in the dialog box.</param>
		/// <param name="caption">The text to display in the title bar of the dialog box.</param>
		/// <param name="detail">The detail info is displayed in the dialog box, typically string </param>
		/// <param name="buttons">One of the <see cref="MessageBoxCustomButtons"/> values that specifies which buttons to display in the dialog box.</param>
		/// <param name="icon">One of the <see cref="MessageBoxCustomIcon"/> values that specifies which icon to display in the dialog box.</param>
		/// <returns>One of the <see cref="MessageBoxCustomResult"/> values.</returns>
		public static MessageBoxCustomResult Show(IWin32Window owner, string text, string caption, string detail, MessageBoxCustomButtons buttons, MessageBoxCustomIcon icon)
		{
			// Same sequence as the other overloads, with detail text and no checkbox.
			using (MessageBoxCustomForm f = new MessageBoxCustomForm(text, caption, detail, buttons, icon))
			{
				if (owner.Handle == System.IntPtr.Zero)
				{
					f.TopMost = true;
				}

				System.IntPtr focusedHWnd = NativeWin32.GetFocus();
				f.ShowDialog(owner);
				if (focusedHWnd != System.IntPtr.Zero && NativeWin32.IsWindow(focusedHWnd) == true)
				{
					NativeWin32.SetFocus(focusedHWnd);
				}
				return f.MessageBoxCustomResult;
			}
		}
		#endregion		// Show Methods
	}
}
