using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;

using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Sony.Capture
{
    /// <summary>
    /// ClipEventArgs are sent by the Clip during change notification.
    /// </summary>
    public class ClipEventArgs : EventArgs
    {
        public Clip Clip;  // the Clip that notified of this change.

        public ClipEventArgs(Clip clip)
        {
            Clip = clip;
        }
    }

    /// <summary>
    /// Clip objects enable clips to be compared, tagged with status, and
    /// carry surprisingly little extra data with them.  If you extend Clip
    /// with more fields, be sure to also extend the XmlSerializers.
    /// Note that, once you create a Clip, you may move it between Lists
    /// and it is still the same Clip.
    /// </summary>
    public class Clip : System.IComparable, ICloneable
    {
        #region constructors
        // only allow client code to create Clip objects via a CaptureController
        public Clip(CaptureController controller)
        {
            // The controller is kept so that Clone and Length can build timecodes that carry the
            // right SMPTE format.
            myController = controller;
        }
        #endregion

        #region protected data
        protected ISMPTETimecode	myIn;
		protected ISMPTETimecode	myOut;
		protected ISMPTETimecode	myActualIn;
		protected ISMPTETimecode	myActualOut;
		/// <summary>
		/// This is the format of whichever of In or Out was last set with a known type. Length is
		/// built in this format.
		/// </summary>
		protected SMPTEType			mySMPTEType;
		/// <summary>
		/// These are cached values. Null means stale, and the value is recomputed on the next read.
		/// The In and Out setters reset them to null.
		/// </summary>
		protected ISMPTETimecode	myLen;
		protected string			myInString;
		protected string			myOutString;
		protected string			myLenString;

		/// <summary>
		/// Keys are normalized temp paths and values are the paths as first spelled, so later
		/// lookups do not depend on case or spelling.
		/// </summary>
		protected Hashtable  myTempFiles;
		protected string     myLastTempFile;
		/// <summary>
		/// Counts opens, not distinct files: opening the same file twice counts two. TempFileClosed
		/// never takes it below zero.
		/// </summary>
		protected uint       myOpenTempFileCount;

        private CaptureController myController;
        #endregion

        #region public data
        public string FilePath = String.Empty;
		public string TapeName = String.Empty;
		public string Comment  = String.Empty;
		public string Rating   = String.Empty;
        public Guid MediaIdentity = Guid.Empty;

        public long DroppedFrameCount;
        public long FileSize;
        public bool IsCapturing;
        #endregion

        #region notification and status
        /// <summary>
        /// Use ClipStatusEvents to update views when the Clip's fields change.
        /// </summary>
        public event ClipEventHandler StatusChanged;

        FileStatus myFileStatus = FileStatus.Unknown;
        public FileStatus FileStatus
        {
            get { return myFileStatus; }
            set
            {
                // Equal values return early, so listeners see only real changes.
                if (myFileStatus == value)
                    return;

                myFileStatus = value;
                
                // Don't broadcast changes if you're actively capturing
                // because all that matters is the CaptureStatus
                if (IsCapturing == false && StatusChanged != null)
                {
                    StatusChanged(this, new ClipEventArgs(this));
                }
            }
        }

        /// <summary>
        /// Probes the disk for FilePath. If the probe throws, the status becomes Unknown, which
        /// still replaces the previous value.
        /// </summary>
        public FileStatus InitFileStatus()
        {
            FileStatus newStatus = FileStatus.Unknown;
            
            try
            {
			    if (File.Exists(FilePath))
			    {
                    newStatus = FileStatus.Online;
			    }
			    else
			    {
                    newStatus = FileStatus.Offline;
                }
            }
            catch (Exception)
            {
            }

            FileStatus = newStatus;
            return newStatus;
        }

        CaptureStatus myCaptureStatus = CaptureStatus.Pending;
        public CaptureStatus CaptureStatus
        {
            get { return myCaptureStatus; }
            set
            {
                if (myCaptureStatus == value)
                    return;
               
				myCaptureStatus = value;
				// The kill time is stamped on every change into Canceled or Failed, including a
				// change from one to the other. It is cleared on any change to another status.
				if (WasKilled)
				{
					myKillTime = DateTime.Now;
				}
				else
				{
					if (DateTime.MinValue != myKillTime)
					{
						myKillTime = DateTime.MinValue;
					}
				}

				// Broadcast changes
                if (IsCapturing && StatusChanged != null)
                {
                    // Unlike FileStatus, capture status is broadcast only while capturing. Changes
                    // made while idle raise no event.
                    StatusChanged(this, new ClipEventArgs(this));
                }
            }
        }

		// This method is just for OpenEdit: it allows for a brief pause
		// between when the capture ended and some other launch we want to do.
		// Checking this flag allows us to keep doing whatever we are doing
		// (recording) for another few seconds, just to make the OE launch
		// look instantaneous.
		private DateTime myKillTime = DateTime.MinValue;
		/// <summary>
		/// True once 3000 ms have passed since the clip was canceled or failed. False while no kill
		/// time is set, for example after a later change to a non-killed status.
		/// </summary>
		public bool CaptureExpired()
		{
			if (myKillTime == DateTime.MinValue)
			{
				return false;
			}

			System.TimeSpan diffTime = DateTime.Now - myKillTime;
			return diffTime.TotalMilliseconds > 3000.0;
		}

        /// <summary>
        /// Null until the first AddError; InitCaptureFields sets it back to null.
        /// </summary>
        public  ArrayList Errors;
        public  bool  HasErrors
        {
            get 
            { 
                // We've never set any errors
                if (Errors == null) 
                    return false;

                return (Errors.Count > 0); 
            }
        }
        public void AddError(Exception err)
        {
            // assume anything that gets here is truly failed
            AddError(err, CaptureStatus.Failed);
        }
        /// <summary>
        /// The error is added before the status changes, so StatusChanged handlers already find it
        /// in Errors. Exceptions here, including ones thrown by those handlers, are swallowed.
        /// </summary>
        public void AddError(Exception err, CaptureStatus status)
        {
            try
            {
                if (Errors == null)
                {
                    Errors = new ArrayList();
                }

                Errors.Add(err);
                CaptureStatus = status;
            }
            catch (Exception) 
            {
            }
        }
		#endregion

        #region object operators
        public override string ToString()
		{
			return FilePath;
		}

		/// <summary>
		/// Clips should be compared using their normalized file names.
		/// </summary>
		public string NormalizedFilePath
		{
            get
            {
                return FilePath.ToLower();
            }
		}

		/// <summary>
		/// Sort order is TapeName, then In, then Out, then FilePath. String parts use the
		/// culture-sensitive, case-sensitive String.CompareTo. Clips without a timecode sort before
		/// clips with one. A non-Clip argument throws InvalidCastException.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj == null)
				return 1;
			
			Clip other = (Clip) obj;
			int res;	

			res = this.TapeName.CompareTo(other.TapeName);
			if (res != 0)
				return res;

			res = SafeCompareTimecodes(myIn, other.In);
			if (res != 0)
				return res;

            res = SafeCompareTimecodes(myOut, other.Out);
			if (res != 0)
				return res;

			return FilePath.CompareTo(other.FilePath);
		}

		public object Clone()
		{
			// Copies only the descriptive fields and the timecodes. Status, errors, sizes,
			// MediaIdentity and temp-file tracking start fresh in the copy.
			Clip newClip = new Clip(this.myController);

            // ClipStatus data fields
            newClip.FilePath    = this.FilePath;
            newClip.TapeName    = this.TapeName;
            newClip.Comment     = this.Comment;
            newClip.Rating      = this.Rating;

            // Timecode fields must be created with the VideoDeviceCategory in
            // order to retrieve the parsing methods that understand the SMPTE
            // format of the timecode.  Directly cloning the timecode can lose
            // that relationship, resulting in "Frames per second" exceptions
            // in the new Clip's SMPTE.
            if (myIn != null)
                newClip.In = myController.CreateTimecode(myIn);
            if (myOut != null)
                newClip.Out = myController.CreateTimecode(myOut);

            // When the source has no In, assigning ActualIn also fills the copy's In, as the
            // ActualIn setter does.
            if (myActualIn != null)
                newClip.ActualIn = myController.CreateTimecode(myActualIn);
            if (myActualOut != null)
                newClip.ActualOut = myController.CreateTimecode(myActualOut);

            return newClip;
		}

        /// <summary>
        /// Return the base name of the FilePath.  Don't use
        /// this to set the FilePath!
        /// </summary>
        public string ShortName
        {
            get
            {
                return Path.GetFileName(FilePath);
            }
        }

        /// <summary>
        /// The dirname component of the clip's full name.
        /// </summary>
        public string Dir
        {
            get
            {
                return Path.GetDirectoryName(FilePath);
            }

            set
            {
                // Keeps the file name and replaces only the directory: setting Dir to D:\New turns
                // C:\Old\a.avi into D:\New\a.avi.
                FilePath = Path.Combine(value, Path.GetFileName(FilePath));
            }
        }

		public SMPTEType TimecodeType
		{
			get { return mySMPTEType; }
		}

		public ISMPTETimecode In
		{
			get 
            { 
                return myIn; 
            }
			set 
			{
                // A timecode whose type is Unknown is stored as null, so In is always either null
                // or of a known format.
                if (value != null)
                {
                    SMPTEType format;
                    format = value.Type();
                    if (format == SMPTEType.Unknown)
                        value = null;
                    else
                        mySMPTEType = format;
                }
                
                myIn = value;
				myInString = null;
				myLen = null;
				myLenString = null;
			}
		}

		public ISMPTETimecode Out
		{
			get 
            { 
                return myOut; 
            }
			set 
            {
                if (value != null)
                {
                    SMPTEType format;
                    format = value.Type();
                    if (format == SMPTEType.Unknown)
                        value = null;
                    else
                        mySMPTEType = format;
                }
                
                myOut = value;
				myOutString = null;
				myLen = null;
				myLenString = null;
			}
		}

		public ISMPTETimecode ActualIn
		{
			get { return myActualIn; }
			set 
            {
                // Filling In from ActualIn also clears the cached length and strings through the
                // In setter.
                if (myIn == null  &&  value != null)
                    In = value; // let "In" transfer to ActualIn if myIn is unset

				myActualIn = value; 
            }
		}

		public ISMPTETimecode ActualOut
		{
			get { return myActualOut; }
			set 
            {
                if (myOut == null  &&  value != null)
                    Out = value; // let "Out" transfer to ActualOut if myOut is unset

				myActualOut = value; 
            }
		}

		public bool HasValidActualIn
		{
			get
			{
				if (myActualIn == null)
					return false;
				return (SMPTEType.Unknown != myActualIn.Type());
			}
		}

		public bool HasValidActualOut
		{
			get
			{
				if (myActualOut == null)
					return false;
				return (SMPTEType.Unknown != myActualOut.Type());
			}
		}

		public string InString
		{
			get
			{
				// Computed once and cached. The result is empty when In is null, and the In setter
				// resets the cache to null.
				if (myInString != null)
					return myInString;

				myInString = string.Empty;
				if (myIn != null)
				{
					myIn.CreateTimecodeString(out myInString);
				}
				return myInString;
			}
		}

		public string OutString
		{
			get
			{
				if (myOutString != null)
					return myOutString;

				myOutString = String.Empty;
				if (myOut != null)
				{
					myOut.CreateTimecodeString(out myOutString);
				}
				return myOutString;
			}
		}

		public ISMPTETimecode Length
		{
            get 
            {
                // Cached until In or Out is reassigned. Null while either end is missing.
                if (myLen != null)
                    return myLen;

                if (myIn == null  ||  myOut == null)
                    return null;

                // just calculate and save it!
                long t = myOut.ConvertToTime() - myIn.ConvertToTime(); 
                // Built in the format of the timecode set last, so if In and Out differ in format,
                // the later one wins.
                myLen = myController.CreateTimecode(mySMPTEType, t);
                return myLen;
            }
		}

		public string LengthString
		{
			get
			{
				if (myLenString != null)
					return myLenString;

                myLenString = String.Empty;
                // Reads through Length so that the length is computed if it is not cached yet.
                ISMPTETimecode l = Length;
				if (l != null)
				{
					l.CreateTimecodeString(out myLenString);
				}
				return myLenString;
			}
		}

		/// <summary>
		/// Modify this.FilePath to make a unique filename by incrementing
		/// the numeric suffix of its base name (or appending " 001").
		/// </summary>
		/// <param name="clipList">List of clips for which we must be unique</param>
		/// <param name="forceIncrement">true= always increment, even if unique</param>
		/// <returns>true if the name is unique now, false if we couldn't make it unique</returns>
        public bool IncrementName(ArrayList clipList, bool forceIncrement)
        {
            // catch any IO or other goofy thrown exceptions, and assume
            // if the file name (which is a filename or empty string)
            // was invalid, then we can't make it unique; so we don't modify it
            // and we return false.
            try
            {
                string fileName = FilePath;
                if (!IOHelpers.IsValidPathName(fileName))
                    return false;

                string dirName  = Path.GetDirectoryName(fileName);
                string fileExt  = Path.GetExtension(fileName);

                // Find the number portion of the file name and get it
                // as a string and as a length (of admittedly whitespace, but who cares)
                // after this loop terminates.
                Regex regex = new Regex(@"^(?<prefix>.*\D*)(?<suffix>\d+)$", RegexOptions.RightToLeft);
                // Right-to-left matching lets the suffix group take every trailing digit, so "Clip
                // 009" splits into "Clip " and "009". After the first pass forceIncrement is
                // cleared, and further passes run only while the name still collides.
                while (forceIncrement || OtherExists(clipList, fileName))
                {
                    string bareName    = Path.GetFileNameWithoutExtension(fileName);
                    string prefix;
                    string numSuffix;
                    Match m = regex.Match(bareName);
                    if (!m.Success)
                    {
                        // this file has no numeric suffix, but we assume someone wants us to increment it
                        // anyway.  If we weren't told to forceIncrement, then we've tried everything
                        // and should return failure.
                        if (!forceIncrement)
                            return false;

                        // A name without trailing digits gets "001" as its suffix, which the
                        // increment below turns into 002: "Take.avi" becomes "Take 002.avi".
                        prefix    = bareName.TrimEnd(null) + " ";
                        numSuffix = "001";
                    }
                    else
                    {
                        prefix    = m.Result("${prefix}");
                        numSuffix = m.Result("${suffix}");
                    }

                    // Find the number portion of the file name and get it
                    // as a length (width), of admittedly whitespace, but who cares.
                    int suffixWidth = numSuffix.Length;
                    if (0 >= suffixWidth)
                        return false;

                    // We have the length of the numeric component now,
                    // but we need to both increment it as an integer
                    // and conserve its exact padding before assigning it back.
                    int bareNum = Int32.Parse(numSuffix);
                    bareNum++;
                    // The D<width> format keeps the zero padding, so "009" becomes "010". It never
                    // truncates, so "999" becomes "1000".
                    string fmt = "{0}{1:D" + suffixWidth + "}{2}";
                    bareName   = String.Format(fmt, prefix, bareNum, fileExt);
                    fileName   = Path.Combine(dirName, bareName);

                    forceIncrement = false;
                } // while the fileName has no match

                // FilePath changes only here; every failure path returns before this line.
                FilePath = fileName;
                return true;
            }
            catch
            {
            }

            return false;
        }
        /// <summary>
        /// Without a list, a collision is checked on disk. With a list, the name is checked against
        /// each clip's FilePath by exact, case-sensitive match.
        /// </summary>
        private bool OtherExists(ArrayList clipList, string fileName)
        {
            if (clipList == null)
            {
                if (File.Exists(fileName))
                    return true;
            }
            else
            {
                foreach (Clip clip in clipList)
                {
                    if (clip.FilePath == fileName)
                        return true;
                }
            }

            return false;
        }

        public string TempFile
        {
            get
            {
                if (myLastTempFile == null)
                    return null;

                if (myTempFiles == null)
                    return null;
                
                // Returns the path as spelled when it was opened, not the normalized key.
                return (string) myTempFiles[myLastTempFile];
            }
        }

        public string NormalizedTempFile
        {
            get
            {
                // Returns the normalized key, not the original spelling.
                return myLastTempFile;
            }
        }

        /// <summary>
        /// A null argument only forgets the last temp file and leaves the open count unchanged.
        /// Returns the count after the call.
        /// </summary>
        public uint TempFileOpened(string tempFile)
        {
            if (tempFile == null)
            {
                myLastTempFile = null;
            }
            else
            {
                if (myTempFiles == null)
                    myTempFiles = new Hashtable();
            
                // This should save us from spelling changes.
                myLastTempFile = StringHelpers.NormalizeFilePath(tempFile);
                myTempFiles[myLastTempFile] = tempFile;
                myOpenTempFileCount++;
            }

            return myOpenTempFileCount;
        }

        public uint TempFileClosed(string tempFile)
        {
            if (tempFile == null)
            {
                return myOpenTempFileCount;
            }

            // This guard keeps the unsigned counter from wrapping below zero. Past it, myTempFiles
            // is non-null, because the count only rises after the table is created.
            if (0 == myOpenTempFileCount)
            {
                return myOpenTempFileCount;
            }

            // This should save us from spelling changes.
            string normalizedName = StringHelpers.NormalizeFilePath(tempFile);
            // Only names registered through TempFileOpened decrement the count.
            if (myTempFiles.ContainsKey(normalizedName))
            {
                return --myOpenTempFileCount;
            }

            return myOpenTempFileCount;
        }

        public uint OpenTempFileCount
        {
            get { return myOpenTempFileCount; }
        }

        /// <summary>
        /// Throws on a null list, unlike the other static list helpers.
        /// </summary>
        public static uint CountOpenTempFiles(ArrayList clipList)
        {
            uint count = 0;

            foreach (Clip c in clipList)
            {
                count += c.OpenTempFileCount;
            }

            return count;
        }

        public void DeleteTempFiles()
        {
            if (myTempFiles == null)
                return;

            // myTempFile as referenced in this code is a hashtable key.
            string normalizedFilename = null;
            // With no FilePath, every tracked temp file is deleted.
            if (false == String.IsNullOrEmpty(FilePath))
                normalizedFilename = StringHelpers.NormalizeFilePath(FilePath);

            foreach (string myTempFile in myTempFiles.Keys)
            {
                // We successfully re-named myTempFile to the final
                // filename for this clip, so don't delete the temp file!
                if (normalizedFilename == myTempFile)
                    continue;

                // The sidecar files, named as the temp file with .sfl or .scc appended, are
                // removed only when the main file was deleted.
                if (TryDeleteFile(myTempFile))
                {
                    TryDeleteFile(myTempFile + ".sfl");
                    TryDeleteFile(myTempFile + ".scc");
                }
            }
        }

        /// <summary>
        /// Returns false when the file is missing or the delete throws. Errors are never
        /// propagated.
        /// </summary>
        private bool TryDeleteFile(string filename)
        {
            if (File.Exists(filename))
            {
                try
                {
                    File.Delete(filename);
                    return true;
                }
                catch
                {
                }
            }

            return false;
        }
        #endregion

        #region compose helpers
        /// <summary>
        /// Initialize fields to remove artifacts from a previous capture.
        /// We do not change FilePath or TapeName, because we want the EDL state
        /// settings to be preserved.
        /// </summary>
        public void InitCaptureFields(bool resetTempFileList)
        {
            myActualIn  = null;
			myActualOut = null;

            DroppedFrameCount = 0L;
			FileSize    = 0;
			Errors      = null;

            // When false, temp files from earlier attempts keep their open count and can still be
            // removed by DeleteTempFiles.
            if (resetTempFileList)
            {
                myTempFiles = null;
                myLastTempFile = null;
                myOpenTempFileCount = 0;
            }

			// IsCapturing must be set before CaptureStatus so that the status setter broadcasts
			// the reset to Pending. If the status was already Pending, no event is raised.
			IsCapturing = true;

            // Regardless of what we were doing before, we're starting over now.
            CaptureStatus = CaptureStatus.Pending;
        }

        /// <summary>
        /// Mediafrontier only handles full frames.  If the Clip times don't
        /// make sense, we can't handle it in batch, so we skip the clip
        /// and start the next one, with the sound muted.
        /// This is in here because Batch Capture supports None, and we don't
        /// want to mess with the "UpdateState" calling order, so there may be other
        /// clips in the list that we can batch-handle.  At least we catch the
        /// capture fail in here.
        /// </summary>
        public bool CanBatchCapture
        {
            get
            {
                if (!IOHelpers.IsValidPathName(FilePath))
                    return false;

                if (myIn == null)
                    return false;

                if (myOut == null)
                    return false;

                // In must be strictly before Out, so equal timecodes fail. The check relies on
                // Compare returning exactly -1 for less-than.
                if ((int)myIn.Compare(myOut) != -1)
                    return false;
                
                return true;
            }
        }

        /// <summary>
        /// Is this Clip in a canceled state?
        /// </summary>
        public bool WasCanceled
        {
            get 
            { 
                lock (this)
                {
                    return (CaptureStatus.Canceled == myCaptureStatus); 
                }
            }
        }

        /// <summary>
        /// Is this Clip in a non-successful completed state?
        /// </summary>
        public bool WasKilled
        {
            get
            {
                lock (this)
                {
                    switch (myCaptureStatus)
                    {
                        case CaptureStatus.Canceled:
                        case CaptureStatus.Failed:
                            return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Is this Clip in a terminal state for any reason?
        /// </summary>
        public bool IsDone
        {
            get
            {
                lock (this)
                {
                    switch (myCaptureStatus)
                    {
                        case CaptureStatus.Complete:
                        case CaptureStatus.Canceled:
                        case CaptureStatus.Failed:
                            return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Did this Clip succeed?
        /// </summary>
        public bool Succeeded
        {
            get { return (CaptureStatus.Complete == myCaptureStatus); }
        }

        /// <summary>
        /// May we write to this Clip's target file?
        /// </summary>
        public bool IsOffline
        {
            get { return (FileStatus.Offline == myFileStatus); }
        }

        /// <summary>
        /// May we read and write to this Clip's target file?
        /// </summary>
        public bool IsOnline
        {
            get { return (FileStatus.Online == myFileStatus); }
        }

        public static bool HasOfflineClips(ArrayList clips)
        {
            if (clips == null)
                return false;

            foreach (Clip c in clips)
            {
                if (c.IsOffline)
                    return true;
            }

            return false;
        }

        public static bool HasOnlineClips(ArrayList clips)
        {
            if (clips == null)
                return false;

            foreach (Clip c in clips)
            {
                if (c.IsOnline)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// fill in the file size according to the temp filename,
        /// which keeps getting bigger as the capture runs.
        /// Returns true if the file size value changed.
        /// </summary>
        public bool UpdateFileSize()
        {
            // Returns true only when the size changed, so callers can skip redundant refreshes.
            lock (this)
            {
                // if we aren't capturing, use the actual file path,
                // else use the temp file path.
                FileInfo info = null;

                // Only use the filesize of the temp file if the clip
                // is actively being captured, otherwise use the final
                // in/out file and get the complete size of the file.
                if (IsCapturing &&
                    ((CaptureStatus.Capturing == myCaptureStatus) || 
                     (CaptureStatus.Finishing == myCaptureStatus) ||
                     (CaptureStatus.Complete == myCaptureStatus)))
                {
                    // sometimes when we are first recording, the tempfilename has not yet been set.
                    if (myLastTempFile != null)
                        info = new FileInfo(myLastTempFile);
                }
                else if (FileStatus == FileStatus.Online)
                {
                    // The final file is read only when it is marked Online. In every other case
                    // the size drops to 0.
                    info = new FileInfo(FilePath);
                }

                long newFileSize = 0;
                if (info != null  &&  info.Exists)
                    newFileSize = info.Length;

                if (newFileSize != FileSize)
                {
                    FileSize = newFileSize;
                    return true;
                }

                return false;
            }
        }
        #endregion

        #region static ops on Clip ArrayLists
        public static Clip FindByFilePath(ArrayList clips, string filePath)
        {
            if (clips == null)
                return null;

            // Returns the first match in list order.
            string fNorm = StringHelpers.NormalizeFilePath(filePath);
            foreach (Clip clip in clips)
            {
                string cNorm = clip.NormalizedFilePath;
                if (fNorm == cNorm)
                    return clip;
            }

            return null;
        }

        /// <summary>
        /// Rather than just using a hash routine, we make normalized strings
        /// to handle various forms of "equality", and then compare a set of
        /// these strings.
        /// </summary>
        public static Clip FindByTempFile(ArrayList clips, string tempFile)
        {
            if (clips == null)
                return null;

            // Yes, this will find zero clips, even though we could search
            // for clips with null tempfile values.
            if (tempFile == null)
                return null;

            string fNorm = StringHelpers.NormalizeFilePath(tempFile);
            foreach (Clip clip in clips)
            {
                if (clip.myTempFiles == null)
                    continue;

                // Matches any temp file the clip has ever opened, not only the last one.
                if (clip.myTempFiles.ContainsKey(fNorm))
                    return clip;
            }

            return null;
        }

        public static void MergeWithList(ArrayList targetClips, Clip newClip)
        {
            string newPath = newClip.NormalizedFilePath;
            foreach (Clip oldClip in targetClips)
            {
                string oldPath = oldClip.NormalizedFilePath;
                if (newPath == oldPath)
                {
                    // Removes at most one clip with the same case-insensitive path. The break is
                    // required because removing inside the foreach invalidates the enumerator.
                    targetClips.Remove(oldClip);
                    break;
                }
            }

            // the current cursor is no longer valid so
            // for simply order the new clip must be at the
            // end of the list.  Will show up at the "top" of the
            // list, but this is the desired behavior
            targetClips.Add(newClip);
        }

        /// <summary>
        /// Source clips are applied in order, so a later source clip replaces an earlier one with
        /// the same path. Each merged clip ends up at the end of the target.
        /// </summary>
        public static void MergeLists(ArrayList targetClips, ArrayList sourceClips)
        {
            foreach (Clip ce in sourceClips)
                MergeWithList(targetClips, ce);
        }

        /// <summary>
        /// If two lists have common clips, their tape names, timecodes, comments and ratings must match.
        /// </summary>
        public static bool CanMergeLists(ArrayList list1, ArrayList list2)
        {
            // Only clips found in both lists under the same case-insensitive path are checked, so
            // clips unique to one list never block a merge. Tape, comment and rating must match
            // exactly, case included. Cost is one comparison per pair of clips.
            foreach (Clip c1 in list1)
            {
                string n1 = c1.NormalizedFilePath;
                foreach (Clip c2 in list2)
                {
                    string n2 = c2.NormalizedFilePath;
                    if (n1 == n2)
                    {
                        if (c1.TapeName != c2.TapeName)
                            return false;
                        if (SafeCompareTimecodes(c1.In, c2.In) != 0)
                            return false;
                        if (SafeCompareTimecodes(c1.Out, c2.Out) != 0)
                            return false;
                        if (c1.Comment != c2.Comment)
                            return false;
                        if (c1.Rating != c2.Rating)
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Compare two timecodes, treating null as less than any timecode.
        /// </summary>
        public static int SafeCompareTimecodes(ISMPTETimecode tc1, ISMPTETimecode tc2)
        {
            // For example, (null, null) gives 0 and (null, any timecode) gives -1.
            if ((null == tc1) && (null == tc2))
                return 0;
            if (null == tc1)
                return -1;
            if (null == tc2)
                return 1;

            return (int)tc1.Compare(tc2);
        }
        #endregion
    }
}
