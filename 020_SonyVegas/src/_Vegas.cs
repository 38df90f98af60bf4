using System;

namespace Sony.Vegas {

    /// <summary>
    /// A MediaPoolEnumerator supports a simple forward-only iteration through
    /// the list of the loaded media when used with foreach.
    /// It is similar in nature to the .NET IEnumerator.
    /// Use foreach to get an instance of this class.
    /// </summary>
    /// <example>
    /// <code>
    /// using System;
    /// using Sony.Vegas;
    ///
    /// public class PrintMediaPathsEx : Script {
    ///    public void Go(Vegas myVegas) {
    ///       //enumerate and print all of the media pathnames in the Media Pool
    ///       foreach (Media m in myVegas.MediaPool) {
    ///          Console.WriteLine(m.FilePath);
    ///       }
    ///    }
    /// }
    /// </code>
    /// </example>
    public class MediaPoolEnumerator : System.Collections.IDictionaryEnumerator {
        /// <summary>
        /// constructor -- not for external use
        /// </summary>
        /// <param name="project">project containing this media</param>
        /// <param name="mediaCOM">COM object controlling this media</param>
        internal MediaPoolEnumerator(Project project, IMediaCOM mediaCOM) {
            // The iterator reports its starting state through an int, which is cast straight to
            // MediaPoolEnumState, so the numeric values of that enum must match what
            // CreateIterator returns.
            myProject = project;
            myCOM = mediaCOM;

            int state = 0;
            myCOM.CreateIterator(out myIterator, out state);
            myCurrentState = (MediaPoolEnumState)state;
        }

        /// <summary>
        /// Advances the enumerator to the next element of the collection.
        /// </summary>
        /// <returns>true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.</returns>
        public bool MoveNext() {
            // This is a four-state machine. Empty and AtEnd are terminal, Unmoved means the native
            // iterator already sits on the first item, and Moved means Current is readable.
            switch(myCurrentState) {
                case MediaPoolEnumState.Empty:
                case MediaPoolEnumState.AtEnd:
                    return false;
                // The first step does not call the iterator, because it is already positioned on
                // the first entry. Advancing here would skip that first media item.
                case MediaPoolEnumState.Unmoved:
                    myCurrentState = MediaPoolEnumState.Moved;
                    return true;
                // Once the iterator reports the end, the state stays AtEnd and every later call
                // returns false until Reset is called.
                case MediaPoolEnumState.Moved: {
                    bool atEnd = false;
                    myIterator.MoveNext(out atEnd);
                    if(atEnd) {
                        myCurrentState = MediaPoolEnumState.AtEnd;
                        return false;
                    }
                    return true;
                }
                default:
                    // Any other state value can only come from an unexpected cast of the
                    // iterator's initial state.
                    throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// Gets the media entry at the current position of the enumerator.
        /// </summary>
        public object Current {
            get {
                // Current is readable only between a successful MoveNext and the end. Before the
                // first MoveNext, after the end, and on an empty pool it throws
                // InvalidOperationException.
                if(MediaPoolEnumState.Moved == myCurrentState) {
                    uint mediaID = 0;
                    MetaPathType metaPathType = MetaPathType.Invalid;
                    myIterator.GetCurrent(out mediaID, out metaPathType);
                    // A new Media wrapper is created on every read, so two reads of Current give
                    // two distinct objects for the same media ID.
                    return Media.CreateInstance(myProject, myCOM, (uint)mediaID, metaPathType);
                }
                throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// Sets the enumerator to its initial position, which is before the first element in the collection.
        /// </summary>
        public void Reset() {
            // An empty pool stays Empty forever, so Reset cannot turn it into a one-item walk
            // through Unmoved.
            if(MediaPoolEnumState.Empty == myCurrentState) return;
            myIterator.Reset();
            // After Reset the iterator is back on the first entry, so the state returns to Unmoved
            // and the next MoveNext returns true without advancing.
            myCurrentState = MediaPoolEnumState.Unmoved;
        }

        /// <summary>
        /// Retrieves both the key and the value of the current dictionary entry.
        /// </summary>
        public System.Collections.DictionaryEntry Entry {
            get {
                // The dictionary key is the file path and the value is the Media itself. Both go
                // through Current, so both throw in the same states.
                Media media = (Media)Current; 
                return new System.Collections.DictionaryEntry(media.FilePath, media);
            }
        }

        /// <summary>
        /// Retrieves the key of the current dictionary entry.
        /// </summary>
        public object Key {
            get {
                Media media = (Media)Current; 
                return media.FilePath;
            }
        }

        /// <summary>
        /// Retrieves the value of the current dictionary entry.
        /// </summary>
        public object Value {
            get {
                return Current;
            }
        }

        /// <summary>
        /// The numeric values are significant, because the constructor casts the iterator's int
        /// state directly to this enum.
        /// </summary>
        private enum MediaPoolEnumState { Empty = 0, Unmoved = 1, Moved = 2, AtEnd = 3 };
        private IMediaPoolIterator myIterator;
        private MediaPoolEnumState myCurrentState;
        private readonly Project myProject;
        private readonly IMediaCOM myCOM;
    }

    /// <summary>
    /// A MediaBin is used for grouping media content in a project
    /// MediaBins can also contain other MediaBins, thus defining a hierarchical directory structure
    /// </summary>
    /// <example>
    /// <code>
    /// using System;
    /// using System.Windows.Forms;
    /// using Sony.Vegas;
    /// 
    /// public class Example : Script {
    ///   public void Go(Vegas vegas) {
    ///       //create a new media bin and add it to the project's media pool
    ///       MediaBin folder = new MediaBin("Media Folder");
    ///       vegas.MediaPool.RootBin.Add(folder);
    ///
    ///       //prompt for a file to import
    ///       OpenFileDialog open = new OpenFileDialog();
    ///       open.AddExtension = true;
    ///       open.CheckFileExists = true;
    ///       open.DefaultExt = "avi";
    ///       open.Filter = "Media files|*.avi;*.mpg;*.wav;*.jpg;*.png|All files (*.*)|*.*";
    ///       if(open.ShowDialog() != DialogResult.OK) {
    ///          return;
    ///       }
    ///       
    ///       //import the selected file
    ///       Media media = Media.CreateInstance(vegas.Project, open.FileName);
    ///       
    ///       //add the media item to the project media pool and our new bin
    ///       vegas.MediaPool.Add(media);
    ///       folder.Add(media);
    /// 
    ///       //add an audio track containing our new item to our project
    ///       AudioTrack audioTrack = AudioTrack.CreateInstance(vegas.Project);
    ///       vegas.Project.Tracks.Add(audioTrack);
    ///       audioTrack.AddAudioEvent(new Timecode(0.0), new Timecode(2.432144));
    ///    }
    /// }
    /// </code>
    /// </example>
    public class MediaBin : BaseList<IMediaBinNode>, IMediaBinNode {
        /// <summary>
        /// Constructs a media bin instance
        /// </summary>
        public MediaBin(Project project, string name) {
            // A bin built by a script has no node yet. Its node ID stays INVALID_BIN_ID until a
            // parent's Add creates it, and only then does addName get used.
            myProject = project;
            project.GetCOM().CreateMediaBinCOM(out myCOM);
            myNodeID = INVALID_BIN_ID;
            // The name is kept here only to be passed to AddBin. After adding, Name reads and
            // writes through the native node instead.
            addName = name;
        }

        /// <summary>
        /// Constructs a media bin instance
        /// </summary>
        public MediaBin(string name) : this(Project.ActiveProject, name) {
        }

        /// <summary>
        /// Is this media item valid?
        /// </summary>
        /// <returns>True if the media bin is valid</returns>
        public bool IsValid() {
            // Node ID 0 marks a bin that has not been added or has since been removed. Every
            // accessor that calls Validate throws for such a bin.
            return INVALID_BIN_ID != myNodeID;
        }
        internal void Validate() {
            if(!IsValid()) {
                throw new System.ApplicationException(Vegas.LRZ("errInvalidMediaBin"));
            }
        }
        /// <summary>
        /// This wraps an existing native node. It shares the parent's COM object and leaves addName
        /// null, so bins obtained this way are already valid and cannot be added again.
        /// </summary>
        internal MediaBin(Project project, IMediaBinCOM com, uint nodeID) {
            myProject = project;
            myCOM = com;
            myNodeID = nodeID;
        }
        internal const uint INVALID_BIN_ID = 0;

        /// <summary>
        /// Returns the media bin node type
        /// </summary>
        public MediaBinNodeType NodeType {
            get { return MediaBinNodeType.Bin; }
        }

        /// <summary>
        /// Returns the ID for this node. It is a unique identifier for this bin
        /// associated with the current project
        /// </summary>
        public uint NodeID {
            get { return myNodeID; }
        }

        /// <summary>
        /// Returns the number of child elements associated with this media bin
        /// </summary>
        /// <returns>Number of media elements</returns>
        protected override int GetCount() {
            Validate();
            int result = 0;
            myCOM.GetCount(myNodeID, out result);
            return result;
        }

        /// <summary>
        /// Returns a media bin node object for the given index
        /// </summary>
        /// <param name="index"></param>
        /// <returns>Media Bin node object</returns>
        protected override IMediaBinNode GetItem(int index) {
            Validate();
			uint nodeID = 0;
			MediaBinNodeType nodeType = MediaBinNodeType.Unknown;
            // A child can be either a nested bin or a media reference. The node type decides which
            // wrapper is built, and any other type is rejected.
            myCOM.GetChildID(myNodeID, index, out nodeID, out nodeType);
			switch(nodeType) {
				case MediaBinNodeType.Bin:
					// Each call builds a new wrapper, so compare bins by NodeID rather than by
					// reference.
					return new MediaBin(myProject, myCOM, nodeID);
				case MediaBinNodeType.MediaRef:
					return Media.CreateInstance(myProject, nodeID);
				default:
					throw new System.ArgumentException(Vegas.LRZ("errInvalidMediaBinType"));
            }
        }

        /// <summary>
        /// Returns the index for a given media bin object
        /// </summary>
        /// <param name="item"></param>
        /// <returns>The index of the media bin node object</returns>
        protected override int BaseIndex(IMediaBinNode item) {
            // An invalid bin or item yields -1 instead of throwing. This lets Contains-style
            // lookups on unadded objects simply report absence.
            int index = -1;
            if(IsValid() && item.IsValid()) {
                myCOM.GetChildIndex(myNodeID, item.NodeID, item.NodeType, out index);
            }
            return index;
        }

        /// <summary>
        /// Adds a Media or MediaBin node to a media bin
        /// </summary>
        /// <param name="item"></param>
        /// <returns>Index where the object's been added</returns>
        protected override int BaseAdd(IMediaBinNode item) {
            Validate();
            if(null == item) {
                throw new System.ArgumentNullException();
            }
            else if(item is MediaBin) {
                MediaBin mb = (MediaBin)item;
                if(mb.IsValid()) {
                    throw new System.ArgumentException(Vegas.LRZ("errMediaBinAdded"));
                }
                else if(null == mb.addName || 0 >= mb.addName.Length) {
                    throw new System.ArgumentException(Vegas.LRZ("errMediaBinNameNotSpec"));
                }
                uint nodeID;
                int index;
                myCOM.AddBin(myNodeID, mb.addName, out nodeID, out index);

                // The native node ID is written back into the caller's object, which makes that
                // same instance valid and usable from now on.
                mb.myNodeID = nodeID;
                return index;
            }
            else if(item is Media) {
                Media m = (Media)item;
                // Media must already be valid, meaning it is in the media pool, before a bin can
                // reference it.
                m.Validate();

                int index=-1;
                myCOM.AddMedia(myNodeID, m.MediaID, out index);
                return index;
            }
            // Any other IMediaBinNode implementation is rejected.
            throw new System.ArgumentException();
        }

        /// <summary>
        /// Removes a node from the media bin. MediaBin, as well as Media nodes can be passed
        /// in as a parameter
        /// </summary>
        /// <param name="item"></param>
        /// <returns>True if successful</returns>
        protected override bool BaseRemove(IMediaBinNode item) {
            // Removal never throws for an unadded bin or a null item; it returns false. The one
            // case that throws is an attempt to remove the root bin.
            if(!IsValid()) {
                return false;
            }
            else if(null == item) {
                return false;
            }
            if(item is MediaBin) {
                MediaBin mb = (MediaBin)item;
                if(!mb.IsValid()) {
                    return false;
                }
                MediaBin mbParent = mb.Parent;
                // Only the root bin has no parent, so a null parent means a script tried to remove
                // the root.
                if(null == mbParent) {
                    throw new System.ArgumentException(Vegas.LRZ("errRemoveRootMediaBin"));
                }
                else if(mbParent.myNodeID != this.myNodeID) {
                    return false;  //not our parent
                }
                myCOM.RemoveBin(mb.myNodeID);
                // The wrapper is invalidated after removal, so later use of it throws. Other
                // wrappers for the same node keep the old ID.
                mb.myNodeID = INVALID_BIN_ID;
                return true;
            }
            else if(item is Media) {
                Media m = (Media)item;
                if(!m.IsValid()) {
                    return false;
                }
                // Only the reference inside this bin is removed. Whether this bin actually held
                // the media is not checked, so the result is true for any valid media.
                myCOM.RemoveMedia(myNodeID, m.MediaID);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Is this media bin the root bin? (bin without a parent)
        /// </summary>
        /// <returns></returns>
        public bool IsRoot() {
            Validate();
            uint nodeID = 0;
            // The root is found by comparing against the native root node ID, not by checking
            // Parent.
            myCOM.GetRoot(out nodeID);
            return this.myNodeID == nodeID;
        }

        /// <summary>
        /// Media bin name
        /// </summary>
        public string Name {
            get {
                Validate();
                string result = null;
                myCOM.GetName(this.myNodeID, out result);
                return result;
            }
            set {
                Validate();
                // The root bin cannot be renamed. Any other bin is renamed through its native
                // node.
                if(IsRoot()) {
                    throw new System.ApplicationException(Vegas.LRZ("errRenameRootMediaBin"));
                }
                myCOM.SetName(myNodeID, value);
            }
        }

        /// <summary>
        /// Parent node which holds this child media bin
        /// </summary>
        public MediaBin Parent {
            get {
                Validate();
                uint nodeID = 0;
                myCOM.GetParentID(myNodeID, out nodeID);
                // A parent ID of 0 means this is the root, so callers must handle a null Parent.
                if(INVALID_BIN_ID == nodeID) {
                    return null;
                }
                return new MediaBin(myProject, myCOM, nodeID);
            }
        }

        private readonly Project myProject;
        private IMediaBinCOM myCOM;
        private uint myNodeID;
        private string addName;
    }


    /// <summary>
    /// A Take is similar to a Media but provides additional functionality about media instances
    /// which are used in this project. When a Take is used to replace the media used in an event
    /// its contents are preserved; so when you change the media back to its original, you will not
    /// loose any settings which you would have had if a take had not been used.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
    public class Take {
        /// <summary>
        /// Constructs an instance of a take, which can be directly added to an event's list of takes
        /// Project argument specifies which project this take is going to be added to
        /// stream argument specifies the MediaStream to be used for the take
        /// active argument specifies whether the take is active or not
        /// name argument specifies the name of the take
        /// </summary>
        /// <example>
        /// <code>
        /// using System;
        /// using Sony.Vegas;
        ///
        /// public class AddTakeEx : Script {
        ///   public void Go(Vegas myVegas) {
        ///      //prompt for a file to import
        ///      OpenFileDialog open = new OpenFileDialog();
        ///      open.AddExtension = true;
        ///      open.CheckFileExists = true;
        ///      open.DefaultExt = "avi";
        ///      open.Filter = "Media files|*.avi;*.mpg;*.wav;*.jpg;*.png|All files (*.*)|*.*";
        ///      if(open.ShowDialog() != DialogResult.OK) {
        ///         return;
        ///      }
        /// 
        ///      //import the selected file
        ///      Media media = Media.CreateInstance(myVegas.Project, open.FileName);
        /// 
        ///      //add the media item to the project media pool
        ///      myVegas.MediaPool.Add(media);
        /// 
        ///      //add a video track containing our media file to our project
        ///      VideoTrack myTrack = VideoTrack.CreateInstance(myVegas.Project);
        ///      VideoEvent event1 = myTrack.AddVideoEvent(new Timecode(0, 1, 0, 0), new Timecode(0, 0, 5, 0));
        ///      myVegas.Project.Tracks.Add(myTrack);
        ///      
        ///      //add the first media stream (0) to our event as a take
        ///      AVMediaStream myStream = (AVMediaStream) media.Streams[0];
        ///      event1.Takes.Add(new Take(myStream));
        ///   }
        /// }
        /// </code>
        /// </example>
        public static Take CreateInstance(Project project, MediaStream mediaStream, bool makeActive, string name) {
            // The public CreateInstance overloads and constructors all funnel here. The stream,
            // active flag and name are stored only until the take is added to an event.
            return new Take(project, mediaStream, makeActive, name);
        }
        private Take(Project project, MediaStream mediaStream, bool makeActive, string name) : this(project) {
            // addParams is what separates a take built by a script from one read from an event.
            // Takes built by the internal ID constructor have no addParams and so can never be
            // added.
            this.addParams = new AddParams();
            this.addParams.stream = mediaStream;
            this.addParams.active = makeActive;
            this.addParams.name = name;
        }
        /// <summary>
        /// Constructs an instance of a take, which can be directly added to an event's list of takes
        /// project will be the active project
        /// stream argument specifies the MediaStream to be used for the take
        /// active argument specifies whether the take is active or not
        /// name argument specifies the name of the take
        /// </summary>
        /// <example>
        /// <code>
        /// using System;
        /// using Sony.Vegas;
        ///
        /// public class AddTakeEx : Script {
        ///   public void Go(Vegas myVegas) {
        ///      //prompt for a file to import
        ///      OpenFileDialog open = new OpenFileDialog();
        ///      open.AddExtension = true;
        ///      open.CheckFileExists = true;
        ///      open.DefaultExt = "avi";
        ///      open.Filter = "Media files|*.avi;*.mpg;*.wav;*.jpg;*.png|All files (*.*)|*.*";
        ///      if(open.ShowDialog() != DialogResult.OK) {
        ///         return;
        ///      }
        /// 
        ///      //import the selected file
        ///      Media media = Media.CreateInstance(myVegas.Project, open.FileName);
        /// 
        ///      //add the media item to the project media pool
        ///      myVegas.MediaPool.Add(media);
        /// 
        ///      //add a video track containing our media file to our project
        ///      VideoTrack myTrack = VideoTrack.CreateInstance(myVegas.Project);
        ///      VideoEvent event1 = myTrack.AddVideoEvent(new Timecode(0, 1, 0, 0), new Timecode(0, 0, 5, 0));
        ///      myVegas.Project.Tracks.Add(myTrack);
        ///      
        ///      //add the first media stream (0) to our event as a take
        ///      AVMediaStream myStream = (AVMediaStream) media.Streams[0];
        ///      event1.Takes.Add(new Take(myStream));
        ///   }
        /// }
        /// </code>
        /// </example>
        public Take(MediaStream mediaStream, bool makeActive, string name) : this(Project.ActiveProject, mediaStream, makeActive, name) {
        }

        /// <summary>
        /// Constructs an instance of a take, which can be directly added to an event's list of takes.
        /// project argument specifies which project this take is going to be added to
        /// stream argument specifies the MediaStream to be used for the take
        /// active argument specifies if the take is active or not
        /// name will be computed based of the Media's file name
        /// </summary>
        /// <example>
        /// <code>
        /// using System;
        /// using Sony.Vegas;
        ///
        /// public class AddTakeEx : Script {
        ///   public void Go(Vegas myVegas) {
        ///      //prompt for a file to import
        ///      OpenFileDialog open = new OpenFileDialog();
        ///      open.AddExtension = true;
        ///      open.CheckFileExists = true;
        ///      open.DefaultExt = "avi";
        ///      open.Filter = "Media files|*.avi;*.mpg;*.wav;*.jpg;*.png|All files (*.*)|*.*";
        ///      if(open.ShowDialog() != DialogResult.OK) {
        ///         return;
        ///      }
        /// 
        ///      //import the selected file
        ///      Media media = Media.CreateInstance(myVegas.Project, open.FileName);
        /// 
        ///      //add the media item to the project media pool
        ///      myVegas.MediaPool.Add(media);
        /// 
        ///      //add a video track containing our media file to our project
        ///      VideoTrack myTrack = VideoTrack.CreateInstance(myVegas.Project);
        ///      VideoEvent event1 = myTrack.AddVideoEvent(new Timecode(0, 1, 0, 0), new Timecode(0, 0, 5, 0));
        ///      myVegas.Project.Tracks.Add(myTrack);
        ///      
        ///      //add the first media stream (0) to our event as a take
        ///      AVMediaStream myStream = (AVMediaStream) media.Streams[0];
        ///      event1.Takes.Add(new Take(myStream));
        ///   }
        /// }
        /// </code>
        /// </example>
        public static Take CreateInstance(Project project, MediaStream mediaStream, bool makeActive) {
            // A null name makes AddSelf ask the media for its default take name when the take is
            // added.
            return new Take(project, mediaStream, makeActive, (string)null);
        }
        /// <summary>
        /// Constructs an instance of a take, which can be directly added to an event's list of takes.
        /// active argument specifies if the take is active or not
        /// project will be the active project
        /// stream argument specifies the MediaStream to be used for the take
        /// name will be computed based off the Media's file name
        /// </summary>
        /// <example>
        /// <code>
        /// using System;
        /// using Sony.Vegas;
        ///
        /// public class AddTakeEx : Script {
        ///   public void Go(Vegas myVegas) {
        ///      //prompt for a file to import
        ///      OpenFileDialog open = new OpenFileDialog();
        ///      open.AddExtension = true;
        ///      open.CheckFileExists = true;
        ///      open.DefaultExt = "avi";
        ///      open.Filter = "Media files|*.avi;*.mpg;*.wav;*.jpg;*.png|All files (*.*)|*.*";
        ///      if(open.ShowDialog() != DialogResult.OK) {
        ///         return;
        ///      }
        /// 
        ///      //import the selected file
        ///      Media media = Media.CreateInstance(myVegas.Project, open.FileName);
        /// 
        ///      //add the media item to the project media pool
        ///      myVegas.MediaPool.Add(media);
        /// 
        ///      //add a video track containing our media file to our project
        ///      VideoTrack myTrack = VideoTrack.CreateInstance(myVegas.Project);
        ///      VideoEvent event1 = myTrack.AddVideoEvent(new Timecode(0, 1, 0, 0), new Timecode(0, 0, 5, 0));
        ///      myVegas.Project.Tracks.Add(myTrack);
        ///      
        ///      //add the first media stream (0) to our event as a take
        ///      AVMediaStream myStream = (AVMediaStream) media.Streams[0];
        ///      event1.Takes.Add(new Take(myStream));
        ///   }
        /// }
        /// </code>
        /// </example>
        public Take(MediaStream mediaStream, bool makeActive) : this(Project.ActiveProject, mediaStream, makeActive, (string)null) {
        }
        /// <summary>
        /// Constructs an instance of a take, which can be directly added to an event's list of takes.
        /// project argument specifies which project this take is going to be added to
        /// stream argument specifies the MediaStream to be used for the take
        /// The take will be active and the name will be computed based off the Media's file name.
        /// </summary>
        /// <example>
        /// <code>
        /// using System;
        /// using Sony.Vegas;
        ///
        /// public class AddTakeEx : Script {
        ///   public void Go(Vegas myVegas) {
        ///      //prompt for a file to import
        ///      OpenFileDialog open = new OpenFileDialog();
        ///      open.AddExtension = true;
        ///      open.CheckFileExists = true;
        ///      open.DefaultExt = "avi";
        ///      open.Filter = "Media files|*.avi;*.mpg;*.wav;*.jpg;*.png|All files (*.*)|*.*";
        ///      if(open.ShowDialog() != DialogResult.OK) {
        ///         return;
        ///      }
        /// 
        ///      //import the selected file
        ///      Media media = Media.CreateInstance(myVegas.Project, open.FileName);
        /// 
        ///      //add the media item to the project media pool
        ///      myVegas.MediaPool.Add(media);
        /// 
        ///      //add a video track containing our media file to our project
        ///      VideoTrack myTrack = VideoTrack.CreateInstance(myVegas.Project);
        ///      VideoEvent event1 = myTrack.AddVideoEvent(new Timecode(0, 1, 0, 0), new Timecode(0, 0, 5, 0));
        ///      myVegas.Project.Tracks.Add(myTrack);
        ///      
        ///      //add the first media stream (0) to our event as a take
        ///      AVMediaStream myStream = (AVMediaStream) media.Streams[0];
        ///      event1.Takes.Add(Take.CreateInstance(myVegas.Project, myStream));
        ///   }
        /// }
        /// </code>
        /// </example>
        public static Take CreateInstance(Project project, MediaStream mediaStream) {
            // Takes made without an explicit flag are active.
            return new Take(project, mediaStream, true, (string)null);
        }
        /// <summary>
        /// Constructs an instance of a take, which can be directly added to an event's list of takes.
        /// project will be the active project
        /// stream argument specifies the MediaStream to be used for the take
        /// The take will be active and the name will be computed based off the Media's file name.
        /// </summary>
        public Take(MediaStream mediaStream) : this(Project.ActiveProject, mediaStream, true, (string)null) {
        }

        /// <summary>
        /// Is this take valid?
        /// </summary>
        /// <returns>Returns a value indicating whether the take object is valid.</returns>
        public bool IsValid() {
            // The take ID is -1 until the take is added to an event. RemoveSelf resets it to -1.
            return INVALID_TAKE_ID != myTakeID;
        }
        internal void Validate() {
            if(!IsValid()) {
                throw new System.ApplicationException(Vegas.LRZ("errInvalidTake"));
            }
        }

        /// <summary>
        /// Compares the attributes of one object with another generic object.
        /// </summary>
        /// <param name="that">the object to compare to</param>
        /// <returns>true if that is equal to this</returns> 
        protected bool MembersEqual(Take that) {
            // An invalid take is never member-equal to anything, even another invalid take. Only
            // the reference checks in Equals and == can make two unadded takes equal.
            return this.myTakeID == that.myTakeID 
                && this.myEventID == that.myEventID 
                && this.myTrackID == that.myTrackID 
                && INVALID_TAKE_ID != myTakeID;
        }
        /// <summary>
        /// Returns the hash code for this object
        /// </summary>
        /// <returns>This take's hashcode</returns>
        public override int GetHashCode() {
            // Only the low 8 bits of each ID are used. For example, track 3, event 258 and take 1
            // give (3<<16)|(2<<8)|1 = 197121, so IDs that differ only above bit 7 share a hash.
            return (((int)myTrackID & 0xff) << 16)|(((int)myEventID & 0xff) << 8)|(myTakeID & 0xff);
        }

        /// <summary>
        /// Returns a value indicating whether this object has the same value for its properties
        /// as the given object.
        /// </summary>
        /// <param name="obj">The object to compare against this take.</param>
        /// <returns></returns>
        public override bool Equals(object obj) {
            // A non-Take, including null, is never equal.
            if(!(obj is Take)) {
                return false;
            }
            if(object.ReferenceEquals(obj, this)) {
                return true;
            }
            return this.MembersEqual((Take)obj);
        }
        /// <summary>
        /// Returns a value indicating whether the two object references point to equal objects.
        /// </summary>
        /// <param name="a">a take instance</param>
        /// <param name="b">another take instance</param>
        /// <returns>True if both take instances are eqaul</returns>
        public static bool operator ==(Take a, Take b) {
            if(object.ReferenceEquals(a, b)) {
                return true;
            }
            else if(null == (Take)a || null == (Take)b) {
                return false;
            }
            return a.MembersEqual(b);
        }
        /// <summary>
        /// Returns a value indicating whether the two object references do not point to equal objects.
        /// </summary>
        /// <param name="a">a take instance</param>
        /// <param name="b">another take instance</param>
        /// <returns>False if both take instances are eqaul</returns>
        public static bool operator !=(Take a, Take b) {
            if(object.ReferenceEquals(a, b)) {
                return false;
            }
            else if(null == (Take)a || null == (Take)b) {
                return true;
            }
            return !a.MembersEqual(b);
        }

        /// <summary>
        /// Every take owns its own COM object for name, offset and channel queries. The track and
        /// event IDs identify which take those calls address.
        /// </summary>
        internal Take(Project project) {
            myProject = project;
            project.GetCOM().CreateTakeCOM(out myCOM);
        }
        internal Take(Project project, uint trackID, long eventID, int takeID) : this(project) {
            myTrackID = trackID;
            myEventID = eventID;
            myTakeID = takeID;
        }
        internal bool IsOwner(uint trackID, long eventID) {
            // Ownership needs a valid take whose track and event IDs both match. Takes lists use
            // this before they index or remove a take.
            return IsValid() && (myTrackID == trackID) && (myEventID == eventID);
        }
        /// <summary>
        /// The checks run in a fixed order: the take must not already be added, must have add
        /// parameters and a stream, and the stream's media type must match the event's (for
        /// example, no audio stream on a video event).
        /// </summary>
        internal int AddSelf(uint trackID, long eventID, MediaType mediaType) {
            if(IsValid()) {
                throw new System.ArgumentException(Vegas.LRZ("errTakeAdded"));
            }
            else if(null == addParams) {
                throw new System.ArgumentException(Vegas.LRZ("errTakeParamsNotSpec"));
            }
            else if(null == addParams.stream) {
                throw new System.ArgumentException(Vegas.LRZ("errMediaStreamNotSpec"));
            }
            else if(addParams.stream.MediaType != mediaType) {
                throw new System.ArgumentException(Vegas.LRZ("errInvalidMediaType"));
            }
            int takeID = -1;
            IEventCOM eventCOM = null;
            myProject.GetCOM().CreateEventCOM(out eventCOM);
            // The native side chooses the take ID. The take's index in the event is therefore
            // known only after this call.
            eventCOM.AddTake(trackID, eventID, addParams.stream.MediaID, addParams.stream.StreamID, addParams.active, out takeID);
            myTrackID = trackID;
            myEventID = eventID;
            // The IDs must be stored before Name is set, because the Name setter validates the
            // take and addresses it by these IDs.
            myTakeID = takeID;
            if(null != addParams.name) {
                Name = addParams.name;
            }
            else {
                // Without an explicit name, the take is named from its media.
                Name = Media.GetDefaultTakeName(myProject, addParams.stream.MediaID);
            }
            return myTakeID;
        }
        internal bool RemoveSelf() {
            if(!IsValid()) {
                return false;
            }
            IEventCOM eventCOM = null;
            myProject.GetCOM().CreateEventCOM(out eventCOM);
			eventCOM.RemoveTake(myTrackID, myEventID, myTakeID);
            // The IDs are reset to the same defaults the fields start with, so a removed take
            // looks exactly like an unadded one. Its addParams are kept, but AddSelf rejects
            // nothing on that basis.
            myTrackID   = 0;
            myEventID   = -1;
            myTakeID    = INVALID_TAKE_ID;
            return true;
        }
        internal const int INVALID_TAKE_ID = -1;
        protected class AddParams {
            public MediaStream stream;
            public string name;
            public bool active = true;
        }
        /// <value>Take's index in the owning Event's list of takes</value>
        public int Index {
            // Index is the take ID itself, which is also the position Takes uses in GetItem.
            get { return myTakeID; }
        }


        /// <value>Media object for this take&#39;s associated media stream</value>
        /// <remarks>
        /// This property will throw an exception if this take is not part of this project.
        /// 
        /// This property will return null if this take is "empty" (an event is able to store
        /// empty takes for those cases where the user does not want the event to have a media
        /// representation).
        /// </remarks>
        public Media Media {
            get {
                Validate();
                uint mediaID = 0;
                MetaPathType metaPathType = MetaPathType.Invalid;
                MediaType mediaType = MediaType.Unknown;
                uint streamID = 0;
                int streamIndex = -1;
                // Result 0 means the take has media, 1 means an empty take (null is returned), and
                // anything else is a failure.
                int result = myCOM.GetMediaInfo(myTrackID, myEventID, myTakeID, out mediaID, out metaPathType, out mediaType, out streamID, out streamIndex);
                if(0 == result) {
                    // The media wrapper is built without a COM object, only from its ID and meta
                    // path type.
                    return Media.CreateInstance(myProject, (IMediaCOM)null, (uint)mediaID, metaPathType);
                }
                else if(1 == result) {
                    return null;
                }
                throw new System.ApplicationException("Failed to get media information for take.");
            }
        }

        /// <value>MediaStream object for this take&#39;s associated media stream</value>
        /// <remarks>
        /// This property will throw an exception if this take is not part of this project.
        /// 
        /// This property will return null if this take is "empty" (an event is able to store
        /// empty takes for those cases where the user does not want the event to have a media
        /// representation).
        /// </remarks>
        public MediaStream MediaStream {
            get {
                Validate();
                uint mediaID = 0;
                MetaPathType metaPathType = MetaPathType.Invalid;
                MediaType mediaType = MediaType.Unknown;
                uint streamID = 0;
                int streamIndex = -1;
                int result = myCOM.GetMediaInfo(myTrackID, myEventID, myTakeID, out mediaID, out metaPathType, out mediaType, out streamID, out streamIndex);
                if(0 == result) {
                    Media media = Media.CreateInstance(myProject, (IMediaCOM)null, (uint)mediaID, metaPathType);
                    return MediaStream.CreateInstance(myProject, media, mediaType, mediaID, (uint)streamID, streamIndex);
                }
                else if(1 == result) {
                    return null;
                }
                throw new System.ApplicationException("Failed to get media information for take.");
            }
        }

        /// <value>File path to the source media of this take</value>
        public string MediaPath {
            get {
                Media media = this.Media;
                // An empty take gives an empty string, not null.
                return (null == media) ? "" : media.FilePath;
            }
        }

        /// <value>Name of this take</value>
        public string Name {
            get {
                Validate();
                string result = null;
                myCOM.GetName(myTrackID, myEventID, myTakeID, out result);
                return result;
            }
            set {
                Validate();
                myCOM.SetName(myTrackID, myEventID, myTakeID, value);
            }
        }

        /// <value>This take&#39;s stream number</value>
        /// <remarks>0 is the zero-based index of the first stream for this take&#39;s media</remarks>
        public int StreamIndex {
            get {
                Validate();
                int streamIndex = 0;
				myCOM.GetStreamIndex(myTrackID, myEventID, myTakeID, out streamIndex);
                return streamIndex;
            }
        }

        /// <value>The offset into the media file for the start of the take</value>
        public Timecode Offset {
            get {
                Validate();
                long offset = 0;
				myCOM.GetOffset(myTrackID, myEventID, myTakeID, out offset);
				// Offsets cross the COM boundary in nanoseconds and are converted using this
				// project's timecode settings.
				return ProjectTimecode.FromNanos(myProject, offset);
            }
            set {
                Validate();
                // The setter passes the Timecode's nanoseconds directly, so a null value fails at
                // value.Nanos. Unlike Fade.Length, there is no explicit null check.
                myCOM.SetOffset(myTrackID, myEventID, myTakeID, value.Nanos);
            }
        }

        /// <value>The length of the source event, which could be bigger or smaller than AvailableLength</value>
        public Timecode Length {
            get {
                Validate();
                long length = 0;
				myCOM.GetLength(myTrackID, myEventID, myTakeID, out length);
				return ProjectTimecode.FromNanos(myProject, length);
            }
        }

        /// <value>The amount of time available from the take&#39;s media handling position to the end of the media</value>
        /// <remarks>
        /// This is useful when you do not want the take to be too big and be out of the media&#39;s range
        /// If you control the take&#39;s length yourself, you would ensure that the take&#39;s length 
        /// would not go past the media&#39;s end.
        /// If you would do such a thing, the renderer would produce unexpected output.
        /// </remarks>
        public Timecode AvailableLength {
            get {
                Validate();
                long availableLength = 0;
				myCOM.GetAvailableLength(myTrackID, myEventID, myTakeID, out availableLength);
				return ProjectTimecode.FromNanos(myProject, availableLength);
            }
        }

        /// <value>True if this take is active, false otherwise</value>
        /// <remarks>
        /// Only 1 take can be active per event
        /// If the event has more than 1 take, it could be customary to deactivate 
        /// all other takes after activating a take
        /// </remarks>
        public bool IsActive {
            get {
                Validate();
                bool active = false;
                myCOM.IsActive(myTrackID, myEventID, myTakeID, out active);
                return active;
            }
        }

        /// <summary>
        /// <para>Audio channels used for this take.</para> 
        ///
        /// <para>This property returns the zero-based index of the first (lowest numbered) audio channel
        /// used by this take. Typically zero, but could be non-zero for sources that have more than two
        /// audio channels.
        /// For video takes with no audio channels, the returned value is zero
        /// and the AudioChannelCount property will return zero.  The two properties are related.</para>
        ///
        /// <para>Audio channels are always contiguous; if the first audio channel used by a take is 2
        /// and the take has two channels, then the take uses channels two and three.</para>
        ///
        /// <para>Note: The get method of this property is valid only for takes that are part
        /// of events on tracks of this project.</para>
        /// </summary>
        public int FirstAudioChannelIndex {
            get {
                Validate();
                int sourceChannel, sourceChannelIndex, sourceChannelCount;
                int hr = myCOM.GetMultichannelAudioInfo(myTrackID, myEventID, myTakeID, out sourceChannel, out sourceChannelIndex, out sourceChannelCount);
                // A negative result follows the HRESULT convention for failure and is reported as
                // an invalid context, not as an out-of-range argument.
                if(0 > hr) {
                    throw new System.ApplicationException(Vegas.LRZ("errInvalidOperationContext"));
                }
                else if(3 > sourceChannel && -1 != sourceChannel) {
                    return 0; // mono media use both active channels of take
                }
                return sourceChannelIndex;
            }
        }

        /// <summary>
        /// <para>Number of audio channels used by this take.</para>
        ///
        /// <para>This property returns the number of audio channels used by this take.
        /// Typically the same as the number of channels in the media's audio stream, 
        /// (except for mono takes from media with more than one channel).   
        /// For video takes with no audio channels, this property returns zero and 
        /// the FirstAudioChannelIndex returns zero.  The two properties are related.</para>
        ///
        /// <para>Note: The get method of this property is valid only for takes that are part
        /// of events on tracks of this project.</para>
        /// </summary>
        public int AudioChannelCount {
            get {
                Validate();
                int sourceChannel, sourceChannelIndex, sourceChannelCount;
                int hr = myCOM.GetMultichannelAudioInfo(myTrackID, myEventID, myTakeID, out sourceChannel, out sourceChannelIndex, out sourceChannelCount);
                if(0 > hr) {
                    throw new System.ApplicationException(Vegas.LRZ("errInvalidOperationContext"));
                }
                else if(3 > sourceChannel && -1 != sourceChannel) {
                    // For mono or stereo media the count is the media's own channel total: 1 for
                    // mono, 2 for stereo.
                    return sourceChannel; // mono media use both active channels of take
                }
                return sourceChannelCount;
            }
        }

        /// <summary>
        /// <para>Select the channels in this take.</para>
        ///
        /// <para>Specify the audio source channels to use for this take.  The channels will be
        /// treated in an application-defined way.  For example, if the take is a mono source
        /// that has multiple channels (such as a surround sound wav file), channel 0 typically
        /// refers to the front left channel and channel 1 to the front right channel.  For a 
        /// stereo source, channel 0 refers to the left channel and channel 1 to the right 
        /// channel.  If a source has more than two channels the take can be configured to render
        /// up to two of its channels using this method.</para>
        /// <para>Note: This method is valid only for takes that are part of events on tracks of this project
        /// whose media has more than two audio channels.</para>
        /// </summary>
        /// <param name="firstChannelIndex">
        /// Specifies the zero-based index of the first (lowest numbered) channel in the source media
        /// that this take should use.
        /// </param>
        /// <param name="channelCount">
        /// Number of audio channels from the source media to use.
        /// Valid values are 1 and 2.
        /// </param>
        public void SetAudioChannels(int firstChannelIndex, int channelCount) {
            Validate();
            // The first index must be 0 or more, and the count must be 1 or 2, before the native
            // side is queried.
            if(0 > firstChannelIndex) {
                throw new System.ArgumentOutOfRangeException();
            }
            else if(0 >= channelCount) {
                throw new System.ArgumentOutOfRangeException();
            }
            else if(2 < channelCount) {
                throw new System.ArgumentOutOfRangeException();
            }
            int sourceChannel, sourceChannelIndex, sourceChannelCount;
			int hr = myCOM.GetMultichannelAudioInfo(myTrackID, myEventID, myTakeID, out sourceChannel, out sourceChannelIndex, out sourceChannelCount);
            if(0 > hr) {
                throw new System.ApplicationException(Vegas.LRZ("errInvalidOperationContext"));
            }
            else if(3 > sourceChannel) {
                throw new System.ApplicationException(Vegas.LRZ("errInvalidOperationContext"));
            }
            else if(firstChannelIndex >= sourceChannel) {
                throw new System.ArgumentOutOfRangeException();
            }
            else if(firstChannelIndex + channelCount > sourceChannel) {
                throw new System.ArgumentOutOfRangeException();
            }
            myCOM.SetMultichannelAudioInfo(myTrackID, myEventID, myTakeID, firstChannelIndex, channelCount);
        }

        private readonly Project myProject;
        private readonly ITakeCOM myCOM;
        private uint myTrackID = 0;
        private long myEventID = -1;
        /// <summary>
        /// A newly built take starts invalid, with track 0, event -1 and take -1.
        /// </summary>
        private int myTakeID = INVALID_TAKE_ID;
        protected Take.AddParams addParams;
    }

    /// <summary>
    /// The Takes class is used for controlling all operations related to takes of a specific event. 
    /// To access an event`s takes, you obtain the collection of an event by using the Takes property 
    /// of an Event object. This class is a BaseList of Take objects.
    /// </summary>
    public class Takes : BaseList<Take> {
        internal Takes(Project project, uint trackID, long eventID, MediaType type) {
            myProject = project;
            myTrackID = trackID;
            myEventID = eventID;
            myMediaType = type;
        }
        protected override int GetCount() {
            int takeCount = 0;
			IEventCOM eventCOM = null;
            myProject.GetCOM().CreateEventCOM(out eventCOM);
            eventCOM.GetTakeCount(myTrackID, myEventID, out takeCount);
            return takeCount;
        }
        protected override Take GetItem(int index) {
            // Each index gives a new wrapper that addresses the take by position. After a take is
            // removed, later wrappers may point at different takes.
            return new Take(myProject, myTrackID, myEventID, index);
        }
        protected override int BaseIndex(Take item) {
            // A take from another event, or an unadded one, reports -1 instead of an index.
            if(!item.IsOwner(myTrackID, myEventID)) {
                return -1;
            }
            return item.Index;
        }
        protected override int BaseAdd(Take item) {
            // The event's media type is passed so that AddSelf can reject a stream of the wrong
            // kind.
            return item.AddSelf(myTrackID, myEventID, myMediaType);
        }
        protected override bool BaseRemove(Take item) {
            // Only a take belonging to this event is removed. Anything else returns false without
            // calling the native side.
            if(!item.IsOwner(myTrackID, myEventID)) {
                return false;
            }
            return item.RemoveSelf();
        }
        private readonly Project myProject;
        private readonly uint myTrackID;
        private readonly long myEventID;
        private readonly MediaType myMediaType;
    }

    /// <summary>
    /// Fades can be applied to both audio and video events
    /// </summary>
    public class Fade : IEffectOwner, IEnvelopeOwner {
        internal Fade(Project project, uint trackID, long eventID, OwnerType ownerType, bool isVideo) {
            myProject = project;
            project.GetCOM().CreateEventCOM(out myEventCOM);
            myTrackID = trackID;
            myEventID = eventID;
            myOwnerType = ownerType;
            myIsVideo = isVideo;
        }
        /// <summary>
        /// Only video fades carry an Effects collection of transitions. For audio fades this stays
        /// null, and callers treat null as "no transitions possible".
        /// </summary>
        private Effects GetFadesCollection() {
            if(myIsVideo) {
                if(null == myFades) myFades = new Effects(this);
            }
            return myFades;
        }

        /// <summary>
        /// The COM object associated indirectly with the transition,
        /// although where possible, the easier to use managed Effect class
        /// is what should be used when working with transition filters and such.
        /// </summary>
        public IEffectCOM EffectCOM {
            get {
                if(null == myEffectCOM) {
                    // The effect COM object is fetched on first use and then cached for the life
                    // of this fade.
                    myEventCOM.GetFadeEffectCOM(myTrackID, myEventID, myOwnerType, out myEffectCOM);
                }
                return myEffectCOM;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the two objects reference the same underlying value.
        /// </summary>
        /// <param name="that">A fade instance</param>
        /// <returns>True if both instances are equal</returns>
        protected bool MembersEqual(Fade that) {
            // A fade is identified by its event plus its owner type. The IsVideo flag and cached
            // COM objects are not part of equality.
            return (that.myEventID == myEventID) && (that.myTrackID == myTrackID) && (that.myOwnerType == myOwnerType);
        }
        /// <summary>
        /// Returns a value indicating whether this object has the same value for its properties
        /// as the given object.
        /// </summary>
        /// <param name="that">A fade instance</param>
        /// <returns>True if both instances are equal</returns>
        public override bool Equals(object that) {
            if(!(that is Fade)) {
                return false;
            }
            if(object.ReferenceEquals(this,that)) {
                return true;
            }
            return MembersEqual((Fade)that);
        }
        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A hash code for the current Object.</returns>
        public override int GetHashCode() {
            // As with Take, only the low 8 bits of track ID, event ID and owner type form the
            // hash.
            return (int)(((myTrackID & 0xff) << 16)|((myEventID & 0xff) << 8)|((uint)myOwnerType & 0xff));
        }
        /// <summary>
        /// Returns a value indicating whether the two object references point to equal objects.
        /// </summary>
        /// <param name="a">A fade instance</param>
        /// <param name="b">A fade instance</param>
        /// <returns>True if both instances are equal</returns>
        public static bool operator ==(Fade a, Fade b) {
            if(object.ReferenceEquals(a, b)) {
                return true;
            }
            else if(null == (Fade)a || null == (Fade)b) {
                return false;
            }
            return a.MembersEqual(b);
        }
        /// <summary>
        /// Returns a value indicating whether the two object references do not point to equal objects.
        /// </summary>
        /// <param name="a">A fade instance</param>
        /// <param name="b">A fade instance</param>
        /// <returns>True if the instances are not equal</returns>
        public static bool operator !=(Fade a, Fade b) {
            if(object.ReferenceEquals(a, b)) {
                return false;
            }
            else if(null == (Fade)a || null == (Fade)b) {
                return true;
            }
            return !a.MembersEqual(b);
        }

        /// <value>Fade length</value>
        public Timecode Length {
            get {
                long length;
                myEventCOM.GetFadeLength(myTrackID, myEventID, myOwnerType, out length);
                return ProjectTimecode.FromNanos(myProject, length);
            }
            set {
                // Length is stored in nanoseconds, so a null Timecode is rejected before it is
                // converted.
                if(null == value) throw new System.ArgumentNullException();
                myEventCOM.SetFadeLength(myTrackID, myEventID, myOwnerType, value.Nanos);
            }
        }

        /// <value>Curve</value>
        public CurveType Curve {
            // The curve and reciprocal curve share one native call. The last argument selects
            // which one: 0 for the curve, 1 for the reciprocal.
            get { return GetCurve(0); }
            set { SetCurve(value, 0); }
        }
        /// <value>Reciprocal curve</value>
        public CurveType ReciprocalCurve {
            get { return GetCurve(1); }
            set { SetCurve(value, 1); }
        }
        private CurveType GetCurve(int reciprocal) {
            // The value -10 is only a placeholder until the native call writes the real curve
            // value.
            int value = -10;
            myEventCOM.GetFadeCurve(myTrackID, myEventID, myOwnerType, reciprocal, out value);
            return (CurveType)value;
        }
        private void SetCurve(CurveType value, int reciprocal) {
            // Only these five curve types may be written. Any other CurveType value, or a raw cast
            // int, throws before the native call.
            switch(value) {
                case CurveType.Fast:
                case CurveType.Linear:
                case CurveType.Slow:
                case CurveType.Sharp:
                case CurveType.Smooth:
                    break;
                default:
                    throw new System.ArgumentException(Vegas.LRZ("errInvalidCurveType"));
            }
            myEventCOM.SetFadeCurve(myTrackID, myEventID, myOwnerType, reciprocal, (int)value);
        }

        /// <value>Gain at end of fade</value>
        public float Gain {
            get {
                float gain;
                myEventCOM.GetFadeGain(myTrackID, myEventID, myOwnerType, out gain);
                return gain;
            }
            set {
                // Gain must lie between 0 and 1, both ends included. NaN fails neither comparison,
                // so it is passed through.
                if(0f > value || 1f < value) {
                    throw new System.ArgumentOutOfRangeException();
                }
                myEventCOM.SetFadeGain(myTrackID, myEventID, myOwnerType, value);
            }
        }

        /// <summary>
        /// Transitions are added as an effect into the Fades collection. This video-only helper property
        /// makes getting and setting the transitioning/dissolve effect easy when setting or working with
        /// the main transition effect that the user thinks of as "transitions for video-events".
        /// </summary>
        public Effect Transition {
            get {
                GetFadesCollection();
                // Audio fades have no fades collection, so Transition reads as null for them
                // instead of throwing.
                if(null == myFades) return null;
                if(0 == myFades.Count) return null;
                return myFades[0];
            }
            set {
                GetFadesCollection();
                if(null == myFades) {
                    // Setting a transition on an audio fade throws, because there is no collection
                    // to put it in.
                    throw new System.ArgumentException( Vegas.LRZ("errSetEventTx") );
                }
                // The transition always occupies slot 0. Setting a new value replaces any existing
                // one, and setting null just removes it.
                if(0 != myFades.Count) {
                    myFades.RemoveAt(0);
                }
                if(null != value) {
                    myFades.Add(value);
                }
            }
        }

        /// <summary>
        /// Removes the transition effect if present.
        /// </summary>
        public bool RemoveTransition() {
            GetFadesCollection();
            if(null != myFades && 0 != myFades.Count) {
                // Removing the transition removes whatever occupies slot 0 of the fades
                // collection.
                return myFades.Remove(myFades[0]);
            }
            return false;
        }

        /// <summary>
        /// The COM object associated indirectly with the transition envelope,
        /// although where possible, the easier to use managed Envelope class
        /// is what should be used when dealing with envelopes.
        /// </summary>
        public IEnvelopeCOM EnvelopeCOM {
            get {
                if(null == myEnvelopeCOM) {
                    // The envelope COM object is fetched on first use and cached, like EffectCOM.
                    myEventCOM.GetTransitionEnvelopeCOM(myTrackID, myEventID, myOwnerType, out myEnvelopeCOM);
                }
                return myEnvelopeCOM; 
            }
        }

        /// <summary>
        /// Determines whether it is possible to add a particular type of envelope to this fade transition.
        /// </summary>
        /// <param name="type">envelope type to check if its possible to add to this item</param>
        /// <returns>True if the user is allowed to add the given envelope type</returns>
        public bool CanAddEnvelope(EnvelopeType type) {
            switch(type) {
                // Transition progress is the only envelope type a fade accepts.
                case EnvelopeType.TransitionProgress: return true;
                default: return false;
            }
        }

        /// <value>Project that contains this fade</value>
        public Project Project {
            get { return myProject; }
        }

        /// <value>Collection of envelopes that apply to this fade transition</value>
        public Envelopes Envelopes {
            get {
                // The Envelopes collection is created on first use and then reused.
                if(null == myEnvelopes) myEnvelopes = new Envelopes(this);
                return myEnvelopes;
            }
        }

        private readonly Project myProject;
        private readonly IEventCOM myEventCOM;
        private readonly uint myTrackID;
        private readonly long myEventID;
        private readonly OwnerType myOwnerType;
        private readonly bool myIsVideo;
        private Effects myFades = null;
        private IEffectCOM myEffectCOM;
        private IEnvelopeCOM myEnvelopeCOM = null;
        private Envelopes myEnvelopes = null;
    }

    /// <summary>
    /// Each event on a video track has related motion data,
    /// and the VideoMotion class is provided to manage this
    /// motion information.
    /// 
    /// Modify the VideoMotion properties such as
    /// ScaleToFill as desired, and use its Keyframes
    /// to describe the desired motion.
    /// </summary>
#pragma warning disable 0618
    public class VideoMotion {
        internal VideoMotion(Project project, uint trackID, long eventID) {
            myProject = project;
            project.GetCOM().CreateVideoMotionCOM(out myCOM);
            myTrackID = trackID;
            myEventID = eventID;            
        }

        /// <value>
        /// Specifies whether the video motion should "fill" the project size or not.
        /// Default is false, video will only "fit" the project size.
        /// </value>
        public bool ScaleToFill {
            get {
                uint flags = GetFlags();
                // The getter tests the bit held in EVENTPANCROP_SCALE_TO_FIT (mask 0x4) of the
                // event's pan/crop flags. The setter goes through a separate native call.
                return (0u != (flags & EVENTPANCROP_SCALE_TO_FIT));
            }
            set {
                myCOM.SetScaleToFit(myTrackID, myEventID, value);
            }
        }

        /// <value>
        /// List of Keyframes that describe the video motion information for the event.
        /// </value>
        public VideoMotionKeyframes Keyframes {
            get {
                // Each read returns a new collection bound to the Position keyframe list. Nothing
                // is cached, so every read reflects the current native state.
                return new VideoMotionKeyframes(myProject, myTrackID, myEventID, VMKeyframeType.Position);
            }
        }

        protected readonly Project myProject;
        protected readonly IVideoMotionCOM myCOM;
        private readonly uint myTrackID;
        private readonly long myEventID;
        
        private uint GetFlags() {
            uint flags = 0u;
            myCOM.GetFlags(myTrackID, myEventID, out flags);
            return flags;
        }        

        /// <summary>
        /// This bit mask is applied to the flags returned by GetFlags.
        /// </summary>
        private uint EVENTPANCROP_SCALE_TO_FIT = 0x00000004;
    }

    /// <summary>
    /// A VideoMotionVertex is paired with several other VideoMotionVertexes
    /// in a VideoMotionBounds to describe the BoundingRectangles
    /// within a VideoMotionKeyframes. A VideoMotionVertex has
    /// an X and Y value describing a point on the video project
    /// where the value 0.0f * ProjectWidth, 0.0f * ProjectHeight is the
    /// center of the project, -0.5f * ProjectWidth, -0.5f * ProjectHeight
    /// is the top left corner of the project, and 0.5f * ProjectWidth,
    /// 0.5f * ProjectHeight is the bottom right corner.
    /// </summary>
    public class VideoMotionVertex {
        /// <summary>
        /// Constructs a VideoMotionVertex at the specified point.
        /// </summary>
        public VideoMotionVertex(float x, float y) {
            // Coordinates are fractions of the project size, centred on the project. For example,
            // in a 1920-wide project, X = -0.5 is the left edge at -960 pixels and 0.5 is the
            // right edge.
            myX = x;
            myY = y;
        }
        /// <value>
        /// Specifies the X value of the Vertex. (Relative to the center of the project)
        /// </value> 
        public float X {
            get {
                return myX;
            }
            set {
                myX = value;
            }
        }
        /// <value>
        /// Specifies the Y value of the Vertex. (Relative to the center of the project)
        /// </value> 
        public float Y {
            get {
                return myY;
            }
            set {
                myY = value;
            }
        }
        /// <summary>
        /// Provides string value of VideoMotionVertex for debugging purposes.
        /// </summary>
        public override string ToString() {
            return "Vertex {" + myX + ", " + myY + "}";
        }
        /// <summary>
        /// These fields are internal so that VideoMotionBounds can pass them as out and ref
        /// arguments to the native calls.
        /// </summary>
        internal float myX;
        internal float myY;
    }

    /// <summary>
    /// A VideoMotionBounds bounds 4 VideoMotionVertexes and defines
    /// the BoundingRectangles within a VideoMotionKeyframes.
    /// </summary>
    public class VideoMotionBounds {
        // Constructs a default VideoMotionBounds where X and Y are 0.0f for all Vertexes
        internal VideoMotionBounds() {
            // The zeroed vertices exist so that COMGet has objects whose fields it can fill in.
            myTopLeft = new VideoMotionVertex(0.0f, 0.0f);
            myTopRight = new VideoMotionVertex(0.0f, 0.0f);
            myBottomLeft = new VideoMotionVertex(0.0f, 0.0f);
            myBottomRight = new VideoMotionVertex(0.0f, 0.0f);
        }
        /// <summary>
        /// Constructs a VideoMotionBounds with the desired TopLeft, TopRight, BottomRight, BottomLeft
        /// VideoMotionVertexes.
        /// </summary>
        public VideoMotionBounds (VideoMotionVertex topLeft, VideoMotionVertex topRight, VideoMotionVertex bottomRight, VideoMotionVertex bottomLeft) {
            // The argument order runs clockwise: top-left, top-right, bottom-right, bottom-left.
            // Any null vertex throws ArgumentNullException.
            myTopLeft = CheckVertex(topLeft);
            myTopRight = CheckVertex(topRight);
            myBottomRight = CheckVertex(bottomRight);
            myBottomLeft = CheckVertex(bottomLeft);
        }
        /// <summary>
        /// Constructs a VideoMotionBounds with the desired Vertex values as arguments.
        /// </summary> 
        public VideoMotionBounds(float topLeftX, float topLeftY, float topRightX, float topRightY, float bottomRightX, float bottomRightY, float bottomLeftX, float bottomLeftY) {
            // This overload takes coordinate pairs in the same clockwise order and always creates
            // fresh vertices, so no null check is needed.
            myTopLeft = new VideoMotionVertex(topLeftX, topLeftY);
            myTopRight = new VideoMotionVertex(topRightX, topRightY);
            myBottomLeft = new VideoMotionVertex(bottomLeftX, bottomLeftY);
            myBottomRight = new VideoMotionVertex(bottomRightX, bottomRightY);
        }

        /// <summary>
        /// Checks the value of VideoMotionVertex to ensure its not null.
        /// </summary>
        private VideoMotionVertex CheckVertex(VideoMotionVertex value) {
            if (value == null) {
                throw new System.ArgumentNullException();
            }
            return value;
        }

        /// <value>Specifies the TopLeft Vertex of this Bounds.</value>
        public VideoMotionVertex TopLeft {
            get {
                return myTopLeft;
            }
            set {
                // Property setters reject null, so every corner of a bounds always holds a vertex.
                myTopLeft = CheckVertex(value);
            }
        }
        /// <value>Specifies the TopRight Vertex of this Bounds.</value>
        public VideoMotionVertex TopRight {
            get {
                return myTopRight;
            }
            set {
                myTopRight = CheckVertex(value);
            }
        }
        /// <value>Specifies the BottomRight Vertex of this Bounds.</value>
        public VideoMotionVertex BottomRight {
            get {
                return myBottomRight;
            }
            set {
                myBottomRight = CheckVertex(value);
            }
        }
        /// <value>Specifies the BottomLeft Vertex of this Bounds.</value>
        public VideoMotionVertex BottomLeft {
            get {
                return myBottomLeft;
            }
            set {
                myBottomLeft = CheckVertex(value);
            }
        }

        /// <summary>
        /// Grabs the bounds from the given project and event for a specific keyframeID.
        /// </summary>
        /// <remarks>
        /// Used by VideoMotionKeyframes.
        /// </remarks>
        internal void COMGet(IVideoMotionCOM com, uint trackID, long eventID, VMKeyframeType listType, int keyframeID) {
            // COMGet writes into the existing vertex objects instead of replacing them. Any vertex
            // a caller got from these properties changes as well.
            com.GetKeyframeBounds(trackID, eventID, listType, keyframeID, out myTopLeft.myX, out myTopLeft.myY, out myTopRight.myX, out myTopRight.myY, out myBottomRight.myX, out myBottomRight.myY, out myBottomLeft.myX, out myBottomLeft.myY);
        }
        
        /// <summary>
        /// Puts the bounds in the the given project and event for a specific keyframeID.
        /// </summary>
        /// <remarks>
        /// Used by VideoMotionKeyframes.
        /// </remarks>
        internal int COMSet(IVideoMotionCOM com, uint trackID, long eventID, VMKeyframeType listType, int keyframeID) {
            // Corners are sent in the same clockwise order used by the constructors. The native
            // return code is passed back to the caller.
            return com.SetKeyframeBounds(trackID, eventID, listType, keyframeID, myTopLeft.myX, myTopLeft.myY, myTopRight.myX, myTopRight.myY, myBottomRight.myX, myBottomRight.myY, myBottomLeft.myX, myBottomLeft.myY);
        }

        private VideoMotionVertex myTopLeft;                   
        private VideoMotionVertex myTopRight;
        private VideoMotionVertex myBottomRight;
        private VideoMotionVertex myBottomLeft;
    }
}
#pragma warning restore 0618
