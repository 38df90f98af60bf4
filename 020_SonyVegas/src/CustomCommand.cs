using System;
using System.Collections.Generic;

namespace Sony.Vegas {
	#region Win32Window

	/// <summary>
	/// Win32Window implements System.Windows.Forms.IWin32Window, enabling
	/// you to use the System.Windows.Forms.OpenFileDialog.
	/// </summary>
	public class Win32Window : System.Windows.Forms.IWin32Window {
		private IntPtr
			myHandle;
		/// <summary>
		/// The handle is stored exactly as given and is not checked; a zero handle is kept as is.
		/// </summary>
		public Win32Window(IntPtr hwnd) {
            myHandle = hwnd;
		}
        public IntPtr Handle {
            get {
                return myHandle;
            }
        }
	}
	#endregion



	#region CustomCommand
	/// <summary>
	/// A named command that can nest under one parent of the same category. The parent chain builds
	/// the dotted full names used in menus and key bindings.
	/// </summary>
	public class CustomCommand {
		// Properties
		/// <summary>
		/// Gets the <see cref="CommandCategory">category</see> this command belongs to.
		/// </summary>
		/// <remarks>
		/// This property corresponds directly to the <see cref="Category"/> argument to
		/// the <see cref="CustomCommand"/> constructor.
		/// </remarks>
		public CommandCategory Category {
			get { return myCategory; }
		}

		/// <summary>
		/// Gets the name of this command.
		/// </summary>
		/// <remarks>
		/// This is the name used to identify this command in the keybindings editor. This name corresponds
		/// directly to the <see cref="Name"/> argument to the <see cref="CustomCommand"/> constructor.
		/// </remarks>
		public string Name {
			get { return myName; }
		}

		/// <summary>
		/// Gets the fully-qualified name of this command.
		/// </summary>
		/// <remarks>
		/// A fully-qualified name is constructed by concatenating the full name of any
		/// parent <see cref="CustomCommand">commands</see> with this command's
		/// <see cref="Name">name</see>.  Each member name in the fully-qualified name is
		/// separated from the next by a '.' (period) character.  For example, the
		/// fully-qualified name for a scripting command named MyScript under a scripting
		/// widget named MyWidget under the top-level, built-in Custom submenu would be
		/// "Custom.MyWidget.MyScript".
		/// </remarks>
		public string FullName {
			get {
				// Recursion stops at the top-level command. Each ancestor adds one segment, so
				// three levels give "Custom.MyWidget.MyScript".
				if (myParent == null) {
					return myName;
				} else {
					return string.Format("{0}.{1}", myParent.FullName, myName);
				}
			}
		}

		/// <summary>
		/// Gets or sets the name to use when displaying this command.
		/// </summary>
		/// <remarks>
		/// This name is used when displaying the name of this command to the user.
		/// Setting this property overrides the <see cref="Name"/> of the command.
		/// </remarks>
		public string DisplayName {
			get {
				// Only null falls back to Name. An empty display name is returned as is, unlike
				// MenuItemName, which also falls back on empty.
				if (myDisplayName == null) {
					return myName;
				} else {
					return myDisplayName;
				}
			}
			set {
				myDisplayName = value;
			}
		}

		/// <summary>
		/// Gets the fully-qualified display name of this command.
		/// </summary>
		/// <remarks>
		/// A fully-qualified display name is constructed by concatenating the full display name of
		/// any parent <see cref="CustomCommand">commands</see> with this command's
		/// <see cref="DisplayName">display name</see>.  Each member name in the fully-qualified
		/// display name is separated from the next by a '.' (period) character.
		/// </remarks>
		public string FullDisplayName {
			get {
				if (myParent == null) {
					return DisplayName;
				} else {
					// This uses DisplayName rather than Name at every level, so one parent's
					// display name can change the full display name of all its descendants.
					return string.Format("{0}.{1}", myParent.FullDisplayName, DisplayName);
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="CustomCommand"/> that contains this command.
		/// </summary>
		/// <remarks>
		/// A parent <see cref="CustomCommand"/> is set internally when this command is added to another command with the <see cref="AddChild"/> method.
		/// </remarks>
		public CustomCommand Parent {
			get { return myParent; }
		}

		/// <summary>
		/// Gets the internal identifier assigned to this command.
		/// </summary>
		public uint ID {
			get { return myCustomCommandID; }
		}

		/// <summary>
		/// Gets or sets the name to use when displaying this command in a menu.
		/// </summary>
		/// <remarks>
		/// If <see cref="MenuItemName"/> is null or empty, the <see cref="DisplayName"/> is used to
		/// generate menus.  Otherwise, the <see cref="MenuItemName"/> is used as the command name in
		/// menus.
		/// </remarks>
		public string MenuItemName {
			get {
				// Both null and empty fall back to DisplayName, so setting "" clears an override.
				if (string.IsNullOrEmpty(myMenuItemName)) {
					return DisplayName;
				} else {
					return myMenuItemName;
				}
			}
			set {
				myMenuItemName = value;
			}
		}

		/// <summary>
		/// Gets or sets the file used to display an icon for this command.
		/// </summary>
		public virtual string IconFile {
			get { return myIconFile; }
			set { myIconFile = value; }
		}

		/// <summary>
		/// Gets or sets the message displayed when the user displays this menu.
		/// </summary>
		public virtual string MenuSelectMessage {
			get { return myMenuSelectMessage; }
			set { myMenuSelectMessage = value; }
		}

		/// <summary>
		/// Gets or sets whether this command should be a valid selection in the keybindings editor.
		/// </summary>
		/// <remarks>
		/// <para>
		/// CustomCommands are valid in the keybindings editor by default. If you are just using this command for menus or toolbars,
		/// and don't want it to show up in the keybindings editor, set <see cref="CanAddToKeybindings"/> to false.
		/// </para>
		/// </remarks>
		public virtual bool CanAddToKeybindings {
			get { return myCanAddToKeybindings; }
			set { myCanAddToKeybindings = value; }
		}

		/// <summary>
		/// Gets or sets whether this command should be a valid selection in the toolbar editor.
		/// </summary>
		/// <remarks>
		/// <para>
		/// CustomCommands are valid in the toolbar editor by default. If you are just using this command for menus or keybindings,
		/// and don't want it to show up in the toolbar editor, set <see cref="CanAddToToolbar"/> to false.
		/// </para>
		/// </remarks>
		public virtual bool CanAddToToolbar {
			get { return myCanAddToToolbar; }
			set { myCanAddToToolbar = value; }
		}

		/// <summary>
		/// Gets or sets whether this command should be a valid selection in the menu editor.
		/// </summary>
		/// <remarks>
		/// <para>
		/// CustomCommands are valid in the menu editor by default. If you are just using this command for toolbars or keybindings,
		/// and don't want it to show up in the menu editor, set <see cref="CanAddToMenu"/> to false.
		/// </para>
		/// </remarks>
		public virtual bool CanAddToMenu {
			get { return myCanAddToMenu; }
			set { myCanAddToMenu = value; }
		}

		/// <summary>
		/// Gets or sets whether this command is enabled.
		/// </summary>
		public virtual bool Enabled {
			get { return myEnabled; }
			set { myEnabled = value; }
		}

		/// <summary>
		/// Gets or sets whether this command is checked.
		/// </summary>
		public virtual bool Checked {
			get { return myChecked; }
			set { myChecked = value; }
		}

		// Methods
		/// <summary>
		/// Returns true if this command has children.
		/// </summary>
		public bool HasChildren() {
			// myChildren is created lazily on the first AddChild that gets that far, so null here
			// just means no children yet.
			return ( (myChildren != null) && (0 < myChildren.Count) );
		}

		/// <summary>
		/// Adds <paramref name="child">child</paramref> as a child command of this command.
		/// </summary>
		/// <param name="child">The child to add.</param>
		/// <returns>True on success, or False if the command couldn't be added.</returns>
		/// <remarks>
		/// The child must be in the same <see cref="Category"/> as the parent.
		/// </remarks>
		public bool AddChild(CustomCommand child) {
			if (child == null) {
				return false;
			}

			// A command can belong to only one parent. Re-adding a child that is already attached,
			// even to this same parent, is refused.
			if (child.myParent != null) {
				return false;
			}

			// Mixed categories are rejected, so every command in a tree shares the root's
			// category.
			if (child.Category != myCategory) {
				return false;
			}

			if (myChildren == null) {
				myChildren = new SortedDictionary<string, CustomCommand>();
			}

			string name = child.Name;
			// Children are keyed by Name, and an empty key is refused before the duplicate check.
			if (string.IsNullOrEmpty(name)) {
				return false;
			}

			// Names must be unique among siblings under the dictionary's default ordinal,
			// case-sensitive comparison. "Run" and "run" can both be added.
			if (myChildren.ContainsKey(name)) {
				return false;
			}

			// The parent link is set only after every check has passed, so a false return leaves
			// both commands unchanged.
			myChildren[name] = child;
			child.myParent = this;
			return true;
		}

		/// <summary>
		/// Returns a collection of the children of this command.
		/// </summary>
		public ICollection<CustomCommand> GetChildren() {
			if (myChildren == null) {
				// An empty array is returned rather than null. Callers must not try to add to it,
				// because arrays reject ICollection.Add.
				return new CustomCommand[] { };
			} else {
				// This is a live view of the dictionary, ordered by name, so children added later
				// show up in it.
				return myChildren.Values;
			}
		}

		/// <summary>
		/// Returns the display name for the associated command category.
		/// </summary>
		/// <param name="category">The command category.</param>
		public static string CategoryDisplayName(CommandCategory category) {
			// The lookup key is built from the enum name, for example "CommandCategory.Scripts".
			return Vegas.LRZ(string.Format("CommandCategory.{0}", category.ToString()));
		}

		/// <summary>
		/// Calls <see cref="OnInvoked"/> if this command is enabled.
		/// </summary>
		public void InvokeCommand() {
			// When the command is disabled, the invocation is silently dropped and no event is
			// raised.
			if (myEnabled) {
				OnInvoked(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raised when this command is invoked by the user.
		/// </summary>
		/// <remarks>
		/// This event is *only* raised if the command is <see cref="Enabled"/> when the command is invoked.
		/// </remarks>
		public event EventHandler Invoked;

		/// <summary>
		/// Called when the command is invoked by the user.
		/// </summary>
		/// <param name="args">Event Args (some value of EventArgs.Empty)</param>
		/// <remarks>
		/// This method is *only* called if the command is <see cref="Enabled"/> when the command is invoked.
		/// </remarks>
		protected virtual void OnInvoked(EventArgs args) {
			// With no subscribers, invoking the command does nothing.
			if (Invoked != null) {
				Invoked(this, args);
			}
		}

		/// <summary>
		/// Raised when Vegas is about to pop-up the menu for this command.
		/// </summary>
		public event EventHandler MenuPopup;

		/// <summary>
		/// Called when Vegas is about to pop-up the menu for this command.
		/// </summary>
		/// <param name="args">Event Args (some value of EventArgs.Empty)</param>
		protected virtual void OnMenuPopup(EventArgs args) {
			if (MenuPopup != null) {
				MenuPopup(this, args);
			}
		}

		// Internals
		#region Internals
		private const int MAX_PATH = 260;

		public CustomCommand(CommandCategory category, string name) {
			// This range check assumes System and Scripts are the lowest and highest
			// CommandCategory values. Any value cast from an out-of-range integer is rejected.
			if ((category < CommandCategory.System) || (category > CommandCategory.Scripts)) {
				throw new ArgumentException(Vegas.LRZ("errInvalidCommandCategory"));
			}

			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentException(Vegas.LRZ("errInvalidCommandName"));
			}

			// A name can be at most 259 characters. A 260-character name throws
			// ApplicationException, not ArgumentException.
			if (name.Length >= MAX_PATH) {
				throw new ApplicationException(Vegas.LRZ("errCommandNameTooLong"));
			}

			// Category and name are readonly, so a command's identity and its key in a parent's
			// child dictionary cannot change after construction.
			myCategory = category;
			myName = name;
		}

		/// <summary>
		/// Until this is called, ID stays 0.
		/// </summary>
		internal void SetIDInternal(uint id) {
			myCustomCommandID = id;
		}

		internal void SetGlyphIndexInternal(int glyphIndex) {
			myGlyphIndex = glyphIndex;
		}

		internal int GlyphIndex {
			get { return myGlyphIndex; }
		}

		/// <summary>
		/// This lets the host raise MenuPopup without exposing the protected OnMenuPopup method.
		/// </summary>
		internal void OnMenuPopupInternal() {
			OnMenuPopup(EventArgs.Empty);
		}

		protected readonly CommandCategory myCategory;
		protected readonly string myName;
		private CustomCommand myParent;
		private SortedDictionary<string, CustomCommand> myChildren;
		private uint myCustomCommandID;
		private string myDisplayName;
		private string myMenuItemName;
		private string myMenuSelectMessage;
		private string myIconFile;
		/// <summary>
		/// -1 means no glyph index has been assigned yet by SetGlyphIndexInternal.
		/// </summary>
		private int myGlyphIndex = -1;
		/// <summary>
		/// Commands start enabled, unchecked, and allowed in the keybindings, toolbar and menu
		/// editors.
		/// </summary>
		private bool myEnabled = true;
		private bool myChecked;
		private bool myCanAddToKeybindings = true;
		private bool myCanAddToToolbar = true;
		private bool myCanAddToMenu = true;
		#endregion
	}
    #endregion



}
