namespace Sony.Vegas {
    /// <summary>
    /// Describes one point on an envelope. A point is either attached, with an owner, envelope type
    /// and index into the owner's point list, or detached, carrying only AddParams until it is
    /// added to an EnvelopePoints collection.
    /// </summary>
    public class ///Stores information about an envelope point, such as position, value, and curves.
    EnvelopePoint {
        /// <summary>
        /// Marks a point as not attached to any envelope. IsValid, MembersEqual and the property
        /// accessors all test against this value.
        /// </summary>
        internal /// A value that represents an invalid point ID.
        const int /// A value that represents an invalid point ID.
        INVALID_POINT_ID = /// A value that represents an invalid point ID.
        -1;

        /// <summary>
        /// The upper bound, in nanoseconds, for the X of a point on a TransitionProgress envelope.
        /// The lower bound is zero, so the allowed range is 0 to 1000000 inclusive.
        /// </summary>
        internal
        const long
        TRANSITION_PROGRESS_TICKS =
        1000000L;

        private IEnvelopeOwner myOwner;
        protected
        AddParams addParams;

        private /// Gets the envelope type of this point.
        EnvelopeType myEnvelopeType = /// Gets the envelope type of this point.
        Sony.Vegas.EnvelopeType.Unknown;
        private /// Gets the index, which represents the position in the parent's list of points, of the EnvelopePoint.
        int myPointID = /// Gets the index, which represents the position in the parent's list of points, of the EnvelopePoint.
        -1;

        /// <summary>
        /// Builds an attached wrapper over an existing point. No COM call is made here, so the
        /// index is not checked against the owner's point count.
        /// </summary>
        internal EnvelopePoint(IEnvelopeOwner owner, EnvelopeType type, int pointID) {
            myOwner = owner;
            myEnvelopeType = type;
            myPointID = pointID;
        }
        public /// Initializes a new instance of the EnvelopePoint class with the given location, value, and curve type. Use Curve to specify the transition between the new EnvelopePoint and the next envelope point.
        EnvelopePoint( /// Initializes a new instance of the EnvelopePoint class with the given location, value, and curve type. Use Curve to specify the transition between the new EnvelopePoint and the next envelope point.
        Timecode x, double y, CurveType curveType) {
            // A point created this way is detached: myPointID stays -1, and X, Y and Curve read
            // and write addParams until AddSelf succeeds.
            addParams = new AddParams(x, y, curveType);
        }
        public /// Initializes a new instance of the EnvelopePoint class with the given location and value. New points will transition using the default curve type.
        EnvelopePoint( /// Initializes a new instance of the EnvelopePoint class with the given location and value. New points will transition using the default curve type.
        Timecode x, double y) {
            // CurveType.Invalid is passed on to AddPoint unchanged, so the owner picks the curve
            // for the new point.
            addParams = new AddParams(x, y,
        CurveType.Invalid);
        }

        internal /// Gets the owner of the envelope point, which is the owner of the envelope that holds this point.
        IEnvelopeOwner Owner {
            get {
                return myOwner;
            }
        }

        public EnvelopeType /// Gets the envelope type of this point.
        EnvelopeType {
            get {
                return myEnvelopeType;
            }
        }

        protected bool
        MembersEqual(EnvelopePoint that) {
            // An invalid point never equals another point by members, even when both fields match.
            // Two detached points are therefore equal only when they are the same reference.
            return myPointID == that.myPointID && myEnvelopeType == that.myEnvelopeType && myPointID != INVALID_POINT_ID && myOwner.Equals(that.myOwner);
        }

        public override bool
        Equals(object obj) {
            if (object.ReferenceEquals(obj, this)) {
                return true;
            }
            if (object.ReferenceEquals(obj, null)) {
                return false;
            }
            if (!(obj is EnvelopePoint)) {
                return false;
            }
            return MembersEqual(
            (EnvelopePoint)obj);
        }
        public static bool operator == (EnvelopePoint a, EnvelopePoint b) {
            if (object.ReferenceEquals(a, b)) {
                return true;
            }
            if (object.ReferenceEquals(a, null)) {
                return false;
            }
            if (object.ReferenceEquals(b, null)) {
                return false;
            }
            return a.MembersEqual(b);
        }
        public static bool operator != (EnvelopePoint a, EnvelopePoint b) {
            if (object.ReferenceEquals(a, b)) {
                return false;
            }
            if (object.ReferenceEquals(a, null)) {
                return true;
            }
            if (object.ReferenceEquals(b, null)) {
                return true;
            }
            return !a.MembersEqual(b);
        }
        public override int GetHashCode() {
            // Uses the index alone as the hash. This keeps equal points hashing alike, but points
            // at the same index on different envelopes collide. Detached points all hash to -1.
            return myPointID;
        }

        public bool /// Returns True if the point is valid; otherwise, False.
        IsValid() {
            return !(myPointID == INVALID_POINT_ID);
        }

        public int /// Gets the position of the point in the parent envelope's list of points.
        Index {
            get {
                return myPointID;
            }
        }

        internal void /// Validates the EnvelopePoint object.
        Validate() {
            // Stops calls on a detached or removed point before they reach the COM layer with
            // index -1.
            if (!IsValid()) {
                throw new System.ApplicationException(Vegas.LRZ("errInvalidEnvelopePt"));
            }
        }

        internal static void /// Validates that a Transition Progress envelope point is within the allowed time range; otherwise, raises an exception.
        ValidateTransitionProgress(EnvelopeType type, long nanos) {
            if (Sony.Vegas.EnvelopeType.TransitionProgress != type) {
                return;
            }
            if (0L > nanos || TRANSITION_PROGRESS_TICKS < nanos) {
                throw new System.ArgumentOutOfRangeException(Vegas.LRZ("errInvalidTxEnvX"));
            }
        }

        internal int /// Adds an EnvelopePoint to the range and returns the index of the added point.
        AddSelf(IEnvelopeOwner owner, EnvelopeType type) {
            // A point that is already attached cannot be added again, whether to the same envelope
            // or to another one.
            if (IsValid()) {
                throw new System.ApplicationException(Vegas.LRZ("errAddEnvPt"));
            }
            if (addParams == null) {
                throw new System.ArgumentException(Vegas.LRZ("errEnvPtParamNotSpec"));
            }
            if (null == addParams.X) {
                throw new System.ArgumentException(Vegas.LRZ("errEnvPtXNotSpec"));
            }
            long nanos = addParams.X.
            Nanos;
            // Checked before the COM call, so an out-of-range transition point never reaches the
            // owner.
            ValidateTransitionProgress(type, nanos);
            double y = addParams.Y;
            int curve = (int)addParams.Curve;
            int index = -1;
            owner.EnvelopeCOM.AddPoint((int)type, nanos, y, curve, out index);
            // The owner reports a failed add by leaving the index at -1. In that case the point
            // stays detached and keeps its addParams.
            if (-1 == index) {
                throw new System.ApplicationException(Vegas.LRZ("errAddEnvPt"));
            }
            // State is assigned only after a successful add. addParams is kept, but the accessors
            // ignore it once the point is valid.
            myOwner = owner;
            myEnvelopeType = type;
            myPointID = index;
            return index;
        }

        internal bool /// Removes this EnvelopePoint from its owner. Returns True if the point was removed; otherwise, False.
        RemoveSelf() {
            if (!IsValid()) {
                return false;
            }
            // The point at index 0 is never removed through this wrapper, so an envelope keeps at
            // least its first point. EnvelopePoints.Clear relies on this.
            if (myPointID == 0) {
                return false;
            }
            myOwner.EnvelopeCOM.RemovePoint((int)myEnvelopeType, myPointID);
            // Resets the wrapper to the detached state. Since addParams is normally null for
            // points obtained from the collection, later X, Y or Curve access throws.
            myPointID = -1;
            myEnvelopeType = Sony.Vegas.EnvelopeType.Unknown;
            myOwner = null;
            return true;
        }

        public Timecode /// Gets the time or location of the point in the EnvelopePoint.
        X {
            // A detached point answers from addParams. If it has none, for example after removal,
            // it throws.
            get {
                if (!IsValid()) {
                    if (addParams != null) {
                        return addParams.X;
                    }
                    throw new System.ApplicationException(Vegas.LRZ("errEnvPtAddParams"));
                }
                long nanos = 0;
                myOwner.EnvelopeCOM.GetPointX((int)myEnvelopeType, myPointID, out nanos);
                return ProjectTimecode.FromNanos(myOwner.Project, nanos);
            }
            set {
                if (null == value) {
                    throw new System.ArgumentNullException();
                }
                if (!IsValid()) {
                    if (addParams != null) {
                        addParams.X = value;
                        return;
                    }
                    throw new System.ApplicationException(Vegas.LRZ("errEnvPtAddParams"));
                }
                // The range check is done before the move, so a rejected X leaves the point where
                // it was.
                ValidateTransitionProgress(myEnvelopeType, value.Nanos);
                // SetPointX can change the point's index, because the list is ordered by X. The
                // index is passed by reference and read back so the wrapper follows its point.
                int newId = myPointID;
                myOwner.EnvelopeCOM.SetPointX((int)myEnvelopeType, ref newId, value.Nanos);
                // The owner reports a refused move with a negative index. The old myPointID is
                // kept, so the wrapper still refers to the unmoved point.
                if (0 > newId) {
                    throw new System.ApplicationException(Vegas.LRZ("errSetEnvPtXExists"));
                }
                myPointID = newId;
            }
        }

        public double /// Gets the value of the EnvelopePoint.
        Y {
            get {
                double y = 0;
                if (!IsValid()) {
                    if (addParams != null) {
                        return addParams.Y;
                    }
                    throw new System.ApplicationException(Vegas.LRZ("errEnvPtAddParams"));
                }
                myOwner.EnvelopeCOM.GetPointY((int)myEnvelopeType, myPointID, out y);
                return y;
            }
            set {
                if (!IsValid()) {
                    if (addParams != null) {
                        addParams.Y = value;
                        return;
                    }
                    throw new System.ApplicationException(Vegas.LRZ("errEnvPtAddParams"));
                }
                // Y is not range checked here. Any clamping to the envelope's Min and Max is left
                // to the owner.
                myOwner.EnvelopeCOM.SetPointY((int)myEnvelopeType, myPointID, value);
            }
        }

        public CurveType /// Gets the type of transition or curve Vegas uses between this point and the next envelope point. The value is one of the CurveType values.
        Curve {
            get {
                if (!IsValid()) {
                    if (addParams != null) {
                        return addParams.Curve;
                    }
                    throw new System.ApplicationException(Vegas.LRZ("errEnvPtAddParams"));
                }
                int curve = 0;
                myOwner.EnvelopeCOM.GetPointCurve((int)myEnvelopeType, myPointID, out curve);
                // The integer from COM is cast unchecked, so a value outside CurveType is returned
                // as is.
                return (CurveType)curve;
            }
            set {
                if (!IsValid()) {
                    if (addParams != null) {
                        addParams.Curve = value;
                        return;
                    }
                    throw new System.ApplicationException(Vegas.LRZ("errEnvPtAddParams"));
                }
                myOwner.EnvelopeCOM.SetPointCurve((int)myEnvelopeType, myPointID, (int)value);
            }
        }

        /// <summary>
        /// Converts the fixed tick limit using the active project rather than the point's own
        /// project. The Timecode can therefore differ when several projects are open.
        /// </summary>
        public static Timecode /// Gets the constant time for maximum progression of a Transitions Progress envelope.
        MaxTransitionProgress {
            get {
                return ProjectTimecode.FromNanos(Project.ActiveProject, TRANSITION_PROGRESS_TICKS);
            }
        }

        protected class ///  Stores the information needed to add a new point.
        AddParams {
            public Timecode ///  Gets the point position or time for a newly added point.
            X;
            public double ///  Gets the point value for a newly added point.
            Y;
            public CurveType ///  Gets the point curve for a newly added point.
            Curve =
            CurveType.Invalid;

            public ///  Initializes a new instance of the AddParams class with the given position, value, and curve.
            AddParams(///  Initializes a new instance of the AddParams class with the given position, value, and curve.
            Timecode x, double y, ///  Initializes a new instance of the AddParams class with the given position, value, and curve.
            CurveType curveType) {
                X = x;
                Y = y;
                Curve = curveType;
            }
        }
    }

    public class ///A collection of EnvelopePoint values that describe the location, value, and curve type of an envelope.
    EnvelopePoints : BaseList<EnvelopePoint> {
        private readonly IEnvelopeOwner myOwner;
        private readonly
        EnvelopeType
        myEnvelopeType;

        internal EnvelopePoints(IEnvelopeOwner owner, EnvelopeType type) {
            myOwner = owner;
            myEnvelopeType = type;
        }

        protected override int GetCount() {
            int retval = 0;
            myOwner.EnvelopeCOM.GetPointCount((int)myEnvelopeType, out retval);
            return retval;
        }
        protected override EnvelopePoint GetItem(int index) {
            // Creates a fresh wrapper each time. Identity comparisons between items must use
            // Equals or ==, not ReferenceEquals.
            return new EnvelopePoint(myOwner, myEnvelopeType, index);
        }

        protected override int BaseIndex(EnvelopePoint item) {
            // A point from another owner, or a detached one, is reported as not found.
            if (!myOwner.Equals(item.Owner)) {
                return -1;
            }
            return item.Index;
        }

        protected override int BaseAdd(EnvelopePoint item) {
            return item.AddSelf(myOwner, myEnvelopeType);
        }

        protected override bool BaseRemove(EnvelopePoint item) {
            if (!myOwner.Equals(item.Owner)) {
                return false;
            }
            return item.RemoveSelf();
        }

        public override void /// Removes all EnvelopePoint values from the collection.
        Clear() {
            int i = Count;
            // Walks from the last index down to 1, so removing a point does not shift the indexes
            // still to be visited. For example, a count of 4 removes indexes 3, 2 and 1 and keeps
            // index 0. Counts of 0 or 1 remove nothing.
            for (int index = i - 1; 1 <= index; index--) {
                Remove(GetItem(index));
            }
        }

        public EnvelopePoint /// Gets an EnvelopePoint at a given time in the collection. If there is no EnvelopePoint at the specified time, this method returns a null value.
        GetPointAtX(Timecode x) {
            if (null == x) {
                return null;
            }
            int i = -1;
            // Looks up a point at exactly this X. A nearby X between points returns null rather
            // than the closest point.
            myOwner.EnvelopeCOM.ContainsPoint((int)myEnvelopeType, x.Nanos, out i);
            if (i == -1) {
                return null;
            }
            return new EnvelopePoint(myOwner, myEnvelopeType, i);
        }
    }
    public class ///Represents an envelope.
    Envelope {
        private IEnvelopeOwner myOwner;
        private readonly EnvelopeType myType;
        private EnvelopePoints myPoints;

        internal static bool /// Determines whether the specified envelope type is used by a subbus.
        IsSubBusType(EnvelopeType type) {
            // The bounds are inclusive and rely on the bus values being contiguous in
            // EnvelopeType.
            return ((EnvelopeType.BusA <= type) && (type <= EnvelopeType.BusZ));
        }
        internal static bool /// Determines whether the specified envelope type is used by an FX Bus.
        IsFXBusType(EnvelopeType type) {
            return ((EnvelopeType.Bus1 <= type) && (type <= EnvelopeType.Bus32));
        }

        internal Envelope(IEnvelopeOwner owner, EnvelopeType type) {
            myOwner = owner;
            myType = type;
        }
        /// <summary>
        /// Creates a detached envelope. It is invalid, so Min, Max, Points and the other validated
        /// members throw until it is added.
        /// </summary>
        public Envelope(EnvelopeType type) {
            myType = type;
        }

        internal IEnvelopeOwner /// Gets the owner of the envelope.
        Owner {
            get {
                return myOwner;
            }
        }

        protected bool /// Validates that this object is an envelope of the same type and owner and returns the result.
        MembersEqual(Envelope that) {
            // A detached envelope never equals another one by members.
            return myType == that.myType && myOwner != null && myOwner.Equals(that.myOwner);
        }

        public override int /// Returns the hash code for this object.
        GetHashCode() {
            // Hashes by type only, which is consistent with equality because equal envelopes share
            // a type.
            return myType.GetHashCode();
        }

        public override bool /// Returns a value that indicates whether this object is an envelope of the same type and owner.
        Equals(object that) {
            if (!(that is Envelope)) {
                return false;
            }
            if (object.ReferenceEquals(this, that)) {
                return true;
            }
            return MembersEqual(/// Returns a value that indicates whether this object is an envelope of the same type and owner.
            (Envelope)that);
        }

        public static bool /// Determines whether the objects are equal.
        operator == (Envelope a, Envelope b) {
            if (object.ReferenceEquals(a, b)) {
                return true;
            }
            if (null == (Envelope)a || null == (Envelope)b) {
                return false;
            }
            return a.MembersEqual(b);
        }

        public static bool /// Determines whether the objects are not equal.
        operator != (Envelope a, Envelope b) {
            if (object.ReferenceEquals(a, b)) {
                return false;
            }
            if (null == (Envelope)a || null == (Envelope)b) {
                return true;
            }
            return !a.MembersEqual(b);
        }

        public bool /// Represents a validity flag for the envelope object.
        IsValid() {
            return !(null == myOwner);
        }

        internal void /// Verifies that the envelope object is valid.
        Validate() {
            if (!IsValid()) {
                throw new System.ApplicationException(Vegas.LRZ("errInvalidEnvelope"));
            }
        }

        internal int /// Adds a new envelope to its active owner. The returned value is the index of the new envelope in the owner's collection. The index may be different than what is expected by the caller if the owner itself controls where to add the envelope.
        AddSelf(IEnvelopeOwner owner) {
            if (IsValid()) {
                throw new System.ApplicationException();
            }
            if (!owner.CanAddEnvelope(myType)) {
                throw new System.ArgumentException(Vegas.LRZ("errInvalidEnvType"));
            }
            int index = -1;
            // The index comes from the owner and is not checked for failure; the envelope is
            // marked attached regardless.
            owner.EnvelopeCOM.Add((int)myType, out index);
            myOwner = owner;
            return index;
        }

        internal bool /// Removes the envelope from its owner, and returns a value that indicates whether the envelope is successfully removed.
        RemoveSelf() {
            if (!IsValid()) {
                return false;
            }
            // The envelope is removed by type, since an owner holds at most one envelope per type.
            myOwner.EnvelopeCOM.Remove((int)myType);
            // Clearing the owner makes the wrapper invalid. A cached Points collection still
            // refers to the old owner.
            myOwner = null;
            return true;
        }

        public EnvelopeType /// Represents the type of the envelope.
        Type {
            get {
                return myType;
            }
        }

        public string /// Represents the string equivalent of the envelope type.
        Name {
            get {
                // Automation envelopes get their display name from the owner, and every other type
                // uses its enum name. The automation branch needs an owner, so a detached
                // automation envelope fails here.
                if ((EnvelopeType.AutomationEnvelopeStart <= myType) && (myType <= EnvelopeType.AutomationEnvelopeEnd)) {
                    string retval = null;
                    myOwner.EnvelopeCOM.GetAutomationName((int)myType, out retval);
                    return retval;
                }
                return myType.ToString();
            }
        }

        public int /// Represents the index of the envelope.
        Index {
            get {
                // A detached envelope reports -1 instead of throwing.
                int retval = -1;
                if (IsValid()) {
                    myOwner.EnvelopeCOM.GetIndex((int)myType, out retval);
                }
                return retval;
            }
        }

        public double /// Represents the minimum value of the envelope.
        Min {
            get {
                Validate();
                double retval = 0.0;
                myOwner.EnvelopeCOM.GetMin((int)myType, out retval);
                return retval;
            }
        }

        public double /// Represents the maximum value of the envelope.
        Max {
            get {
                Validate();
                double retval = 0.0;
                myOwner.EnvelopeCOM.GetMax((int)myType, out retval);
                return retval;
            }
        }

        public double /// Gets the neutral (mid) value of the envelope.
        Neutral {
            get {
                Validate();
                double retval = 0.0;
                myOwner.EnvelopeCOM.GetMid((int)myType, out retval);
                return retval;
            }
        }

        public double /// Represents the value of the envelope at defined time.
        ValueAt(Timecode position) {
            Validate();
            if (null == position) {
                throw new System.ArgumentNullException();
            }
            double retval = 0.0;
            myOwner.EnvelopeCOM.GetValueAt((int)myType, position.Nanos, out retval);
            return retval;
        }

        public EnvelopePoints /// Represents the points of the envelope.
        Points {
            get {
                Validate();
                // Created once and cached. It captures the owner at that moment, so it is built
                // only after Validate passes.
                if (myPoints == null) {
                    myPoints = new EnvelopePoints(myOwner, myType);
                }
                return myPoints;
            }
        }
    }
    public class ///Represents the envelopes in a Vegas document.
    Envelopes : BaseList<Envelope> {
        private readonly IEnvelopeOwner myOwner;

        internal Envelopes(IEnvelopeOwner owner) {
            myOwner = owner;
        }

        protected override int GetCount() {
            int retval = 0;
            myOwner.EnvelopeCOM.GetCount(out retval);
            return retval;
        }

        protected override Envelope GetItem(int index) {
            int type = 0;
            myOwner.EnvelopeCOM.GetEnvelopeID(index, out type);
            return new Envelope(myOwner, (EnvelopeType)type);
        }

        protected override int BaseAdd(Envelope item) {
            // Rejects a second envelope of a type the owner already has, before any change is
            // made.
            if (HasEnvelope(item.Type)) {
                throw new System.ApplicationException(Vegas.LRZ("errEnvExists"));
            }
            return item.AddSelf(myOwner);
        }

        protected override bool BaseRemove(Envelope item) {
            if (!myOwner.Equals(item.Owner)) {
                return false;
            }
            return item.RemoveSelf();
        }

        public bool /// Returns a value indicating whether the object contains an envelope with the same type.
        HasEnvelope(EnvelopeType type) {
            // A negative index from GetIndex means no envelope of this type exists.
            int index = -1;
            myOwner.EnvelopeCOM.GetIndex((int)type, out index);
            return (index >= 0);
        }

        public Envelope /// Returns an envelope of the given type, if one exists in this object; otherwise, returns null.
        FindByType(EnvelopeType type) {
            int index = -1;
            myOwner.EnvelopeCOM.GetIndex((int)type, out index);
            if (index >= 0) {
                return new Envelope(myOwner, type);
            }
            return null;
        }
    }

    public class ///Represents a keyframe.
    Keyframe {
        protected Effect myOwner;
        protected IEffectCOM myCOM;
        protected uint myEffectID;
        internal Timecode addPosition;

        protected
        void /// Sets the owner object for this keyframe.
        SetOwner(Effect owner) {
            myOwner = owner;
            if (null == owner) {
                myCOM = null;
                myEffectID = 0;
                return;
            }
            myCOM = owner.COM;
            myEffectID = owner.SessionID;
        }

        protected long myPosition = INVALID_KEYFRAME_POSITION;

        internal Keyframe(Effect owner, long position) {
            SetOwner(owner);
            myPosition = position;
        }
        /// <summary>
        /// Creates a detached keyframe. Its position stays at INVALID_KEYFRAME_POSITION until
        /// AddSelf succeeds, so Validate throws before then.
        /// </summary>
        public Keyframe(Timecode position) {
            addPosition = position;
        }

        public bool /// Returns True if this object is valid; otherwise, False.
        IsValid() {
            // Validity depends only on the position sentinel, because keyframes are looked up by
            // position.
            return !(INVALID_KEYFRAME_POSITION == myPosition);
        }

        internal void /// Verifies that the object is valid.
        Validate() {
            if (IsValid()) {
                return;
            }
            throw new System.Exception(Vegas.LRZ("errInvalidKeyframe"));
        }

        public Effect Effect {
            get {
                return myOwner;
            }
        }

        public int Index {
            get {
                int retval = -1;
                // A detached keyframe reports -1, without a COM call.
                if (IsValid()) {
                    myCOM.GetKeyframeIndex(myEffectID, myPosition, out retval);
                }
                return retval;
            }
        }

        public Timecode Position {
            get {
                Validate();
                return ProjectTimecode.FromNanos(myOwner.Project, myPosition);
            }
            set {
                Validate();
                if (null == value) {
                    throw new System.ArgumentNullException();
                }
                int retval = -1;
                // The old position identifies the keyframe to move. myPosition is updated only
                // after the owner reports success, so a failed move keeps the wrapper on the old
                // keyframe.
                myCOM.SetKeyframePosition(myEffectID, myPosition, value.Nanos, out retval);
                if (0 > retval) {
                    throw new System.ApplicationException(Vegas.LRZ("errSetKeyframeX"));
                }
                myPosition = value.Nanos;
            }
        }

        public VideoKeyframeType /// Gets the transition type applied to the keyframe.
        Type {
            get {
                Validate();
                VideoKeyframeType retval;
                myCOM.GetKeyframeType(myEffectID, myPosition, out retval);
                return retval;
            }
            set {
                Validate();
                myCOM.SetKeyframeType(myEffectID, myPosition, value);
            }
        }

        public string /// Sets the name of a preset for a given keyframe.
        Preset {
            set {
                Validate();
                myCOM.SetPreset(myEffectID, myPosition, value);
            }
        }

        internal int /// Adds this object to its active owner. The index returned is the index of the object in the owner's collections. The index may be different than the value requested by the caller if the owner itself has any control over where to insert the object into its list.
        AddSelf(Effect effect) {
            if (null == addPosition) {
                throw new System.ArgumentException(Vegas.LRZ("errKeyframeXNotSpec"));
            }
            effect.Validate();
            int retval = -1;
            // A negative result means the effect refused the add. The keyframe then stays detached
            // with addPosition kept.
            effect.COM.AddKeyframe(effect.SessionID, addPosition.Nanos, out retval);
            if (0 > retval) {
                throw new System.ApplicationException(Vegas.LRZ("errAddKeyframe"));
            }
            // Owner and position are set only after a successful add. addPosition is cleared so
            // the keyframe is now keyed by myPosition alone.
            SetOwner(effect);
            myPosition = addPosition.Nanos;
            addPosition = null;
            return retval;
        }

        internal bool /// Attempts to remove the keyframe from its owner collection. True is returned if the object is successfully removed from its owner. False is returned and the object remains in its owner's collection in all other cases.
        RemoveSelf() {
            if (!IsValid()) {
                return false;
            }
            // A non-zero COM result leaves the wrapper attached and unchanged.
            if (myCOM.RemoveKeyframe(myEffectID, myPosition) != 0) {
                return false;
            }
            SetOwner(null);
            myPosition = INVALID_KEYFRAME_POSITION;
            return true;
        }

        /// <summary>
        /// Equals long.MinValue. Real positions are never expected to take this value.
        /// </summary>
        internal static long /// A position value that represents an invalid keyframe position.
        INVALID_KEYFRAME_POSITION = /// A position value that represents an invalid keyframe position.
        -9223372036854775808L;
    }

    public class ///Represents a collection of keyframes owned by an effect.
    Keyframes : BaseList<Keyframe> {
        private readonly /// Gets the owner of the keyframe collection.
        Effect /// Gets the owner of the keyframe collection.
        myOwner;

        protected readonly IEffectCOM myCOM;
        protected readonly uint myEffectID;

        internal Keyframes(Effect owner) {
            myOwner = owner;
            myCOM = owner.COM;
            myEffectID = owner.SessionID;
        }

        protected override int GetCount() {
            int retval = 0;
            myCOM.GetKeyframeCount(myEffectID, out retval);
            return retval;
        }
        protected override Keyframe GetItem(int index) {
            // The sentinel stays in place if COM does not write a position, and the resulting
            // keyframe is invalid.
            long position = Keyframe.INVALID_KEYFRAME_POSITION;
            myCOM.GetKeyframePosition(myEffectID, index, out position);
            return new Keyframe(myOwner, position);
        }

        protected override int BaseIndex(Keyframe item) {
            if (!myOwner.Equals(item.Effect)) {
                return -1;
            }
            return item.Index;
        }

        protected override int BaseAdd(Keyframe item) {
            return item.AddSelf(myOwner);
        }

        protected override bool BaseRemove(Keyframe item) {
            if (!myOwner.Equals(item.Effect)) {
                return false;
            }
            return item.RemoveSelf();
        }
    }

    public class ///Represents an effect.
    Effect {
        internal const int INVALID_SESSION_ID = 0;
        private IEffectOwner myOwner;
        private IEffectCOM myCOM;
        private uint mySessionID;
        protected PlugInNode addPlugInNode;
        protected PlugInNode myPlugInNode;
        protected Keyframes myKeyframes;
        private bool myAttemptedOFX;
        private OFXEffect myOFXEffect;

        /// <summary>
        /// Wraps an existing effect. No COM call is made, so the session ID is not checked.
        /// </summary>
        internal Effect(IEffectOwner owner, uint sessionID) {
            myOwner = owner;
            myCOM = myOwner.EffectCOM;
            mySessionID = sessionID;
        }

        internal
        IEffectCOM COM {
            get {
                return myCOM;
            }
        }

        internal Project Project {
            get {
                return myOwner.Project;
            }
        }

        internal /// Gets the session ID of the effect.
        uint SessionID {
            get {
                return mySessionID;
            }
        }

        /// <summary>
        /// Creates a detached effect from a plug-in. It becomes valid only when added to an Effects
        /// collection.
        /// </summary>
        public Effect(PlugInNode plugIn) {
            if (null == plugIn) {
                throw new System.ArgumentNullException();
            }
            myCOM = null;
            mySessionID = 0;
            addPlugInNode = plugIn;
        }

        public bool /// Determines whether the effect object is valid.
        IsValid() {
            return !(0 == mySessionID);
        }

        internal void /// Validates the effect object.
        Validate() {
            if (!IsValid()) {
                throw new System.Exception(Vegas.LRZ("errInvalidEffect"));
            }
        }

        internal IEffectOwner /// Gets the owner of the effect.
        Owner {
            get {
                return myOwner;
            }
        }

        protected bool /// Determines whether the objects are equal.
        MembersEqual(Effect that) {
            return mySessionID == that.mySessionID && null != myOwner && myOwner.Equals(that.myOwner);
        }

        public override bool /// Determines whether the objects are equal.
        Equals(object that) {
            if (!(that is Effect)) {
                return false;
            }
            if (object.ReferenceEquals(this, that)) {
                return true;
            }
            return MembersEqual(/// Determines whether the objects are equal.
            (Effect)that);
        }

        public static bool /// Determines whether the objects are equal.
        operator == (Effect a, Effect b) {
            if (object.ReferenceEquals(a, b)) {
                return true;
            }
            if (null == (Effect)a || null == (Effect)b) {
                return false;
            }
            return a.MembersEqual(b);
        }

        public static bool /// Determines whether the objects are not equal.
        operator != (Effect a, Effect b) {
            if (object.ReferenceEquals(a, b)) {
                return false;
            }
            if (null == (Effect)a || null == (Effect)b) {
                return true;
            }
            return !a.MembersEqual(b);
        }

        public override int /// Gets a hash code for the effect.
        GetHashCode() {
            return mySessionID.GetHashCode();
        }

        internal int /// Adds an effect to the collection and returns the index of the added effect.
        AddSelf(IEffectOwner owner, int index) {
            if (null == addPlugInNode) {
                throw new System.ArgumentException(Vegas.LRZ("errUnknownEffectPlugIn"));
            }
            // An attached effect cannot be added a second time.
            if (IsValid()) {
                throw new System.ApplicationException(Vegas.LRZ("errFailAddEffect"));
            }
            uint retval = 0;
            owner.EffectCOM.AddEffect(addPlugInNode.COM, ref index, out retval);
            // A session ID of 0 from the owner means the add failed. The effect stays detached
            // with its plug-in node kept.
            if (retval == 0) {
                throw new System.ApplicationException(Vegas.LRZ("errFailAddEffect"));
            }
            myOwner = owner;
            myCOM = myOwner.EffectCOM;
            mySessionID = retval;
            // The plug-in node moves from the pending slot to the attached one, so PlugIn still
            // answers without a COM call.
            myPlugInNode = addPlugInNode;
            addPlugInNode = null;
            return index;
        }

        internal int /// Adds an effect to the collection and returns the index of the added effect.
        AddSelf(IEffectOwner owner) {
            // -1 is passed through as the requested index; where that places the effect is left to
            // the owner.
            return AddSelf(owner, -1);
        }

        internal bool /// Removes an effect from the collection and returns a value that indicates whether the effect is successfully removed.
        RemoveSelf() {
            if (!IsValid()) {
                return false;
            }
            // Owner, COM interface and session ID are cleared. Keyframes and OFXEffect cached
            // earlier still hold the old references.
            myCOM.RemoveEffect(mySessionID);
            myOwner = null;
            myCOM = null;
            mySessionID = 0;
            return true;
        }

        public int /// A value specifying the index of the effect.
        Index {
            get {
                int retval = -1;
                // A detached effect reports -1, without a COM call.
                if (IsValid()) {
                    myCOM.GetEffectIndex(mySessionID, out retval);
                }
                return retval;
            }
        }

        public PlugInNode /// Gets the PlugInNode that represents the type of the effect.
        PlugIn {
            get {
                if (null == myPlugInNode) {
                    if (null != addPlugInNode) {
                        return addPlugInNode;
                    }
                    if (IsValid()) {
                        IPlugInNodeCOM newCOM = null;
                        myCOM.GetEffectPlugIn(mySessionID, out newCOM);
                        myPlugInNode = new PlugInNode(newCOM);
                    }
                }
                return myPlugInNode;
            }
        }

        public string /// Gets the name of the effect.
        Description {
            get {
                return PlugIn.Name;
            }
        }

        public bool /// A value that indicates whether the effect is bypassed.
        Bypass {
            // The bypass members have no Validate; on a detached effect myCOM is null.
            get {
                bool retval;
                myCOM.GetBypass(mySessionID, out retval);
                return retval;
            }
            set {
                myCOM.SetBypass(mySessionID, value);
            }
        }

        public bool /// A value that indicates whether an applied video effect is applied before or after the event's Pan/Crop effect.
        ApplyBeforePanCrop {
            get {
                // Only video events have the pre/post switch. Other owners read false, and setting
                // the value has no effect.
                if (this.Owner is VideoEvent) {
                    bool retVal = false;
                    myCOM.GetPrePostSwitch(mySessionID, out retVal);
                    return retVal;
                }
                return false;
            }
            set {
                if (this.Owner is VideoEvent) {
                    myCOM.SetPrePostSwitch(mySessionID, value);
                }
                return;
            }
        }

        public Keyframes /// Gets a list of keyframes that determine when effect values change while the effect is applied to media.
        Keyframes {
            get {
                // Keyframes need a valid session ID, so the list is created only after Validate
                // passes, then cached.
                Validate();
                if (myKeyframes == null) {
                    myKeyframes = new Keyframes(this);
                }
                return myKeyframes;
            }
        }

        public EffectPresets /// Gets a list of presets that are compatible with the effect.
        Presets {
            get {
                // A new EffectPresets is built from COM on every read.
                IPlugInNodeCOM com = null;
                myCOM.GetEffectPlugIn(mySessionID, out com);
                if (com == null) {
                    throw new System.ApplicationException(Vegas.LRZ("errFindEffectPlugIn"));
                }
                return new EffectPresets(com);
            }
        }
        public string /// Sets the name of a preset for a given effect.
        Preset {
            set {
                // -1 fills the slot where Keyframe.Preset passes a keyframe position, so the
                // preset applies to the effect as a whole.
                myCOM.SetPreset(mySessionID, -1, value);
            }
        }

        public EffectPreset /// Application of a preset via an effect object.
        CurrentPreset {
            get {
                int retval = -1;
                int com = myCOM.GetCurrentPreset(mySessionID, -1, out retval);
                // A preset is returned only when the call returns 0 and the index is non-negative;
                // otherwise the result is null.
                if (com == 0 && 0 <= retval) {
                    return Presets[retval];
                }
                return null;
            }
            set {
                // Assigning null is ignored.
                if (value != null) {
                    myCOM.SetCurrentPreset(mySessionID, -1, value.Index);
                }
            }
        }

        public bool /// Gets a boolean value that indicates whether the effect is an OFX effect.
        IsOFX {
            get {
                return null != this.OFXEffect;
            }
        }

        public OFXEffect /// Gets a list of OFX parameters for an OFX effect.
        OFXEffect {
            get {
                // The flag is set before the COM call, so a failed or null result is remembered.
                // Later reads then return null without asking COM again.
                if (!myAttemptedOFX) {
                    myAttemptedOFX = true;
                    IOFXPlugCOM plugCOM;
                    if (myCOM.CreateOFXPlugCOM(mySessionID, out plugCOM) != 0) {
                        return null;
                    }
                    if (null == plugCOM) {
                        return null;
                    }
                    myOFXEffect = new OFXEffect(myOwner.Project, plugCOM, mySessionID);
                }
                return myOFXEffect;
            }
        }
    }

    public class ///Represents a collection of effects.
    Effects : BaseList<Effect> {
        private readonly IEffectOwner myOwner;
        private readonly IEffectCOM myCOM;
        private readonly int myMinEffectCount;

        internal Effects(IEffectOwner owner) {
            myOwner = owner;
            myCOM = myOwner.EffectCOM;
            myMinEffectCount = 0;
        }
        internal Effects(IEffectOwner owner, int minEffectCount) {
            myOwner = owner;
            myCOM = myOwner.EffectCOM;
            myMinEffectCount = minEffectCount;
        }

        protected override int GetCount() {
            int retval = 0;
            myCOM.GetEffectCount(out retval);
            return retval;
        }
        protected override Effect GetItem(int index) {
            uint sessionID;
            myCOM.GetSessionID(index, out sessionID);
            // A new wrapper is built each time. Equality uses the session ID.
            return new Effect(myOwner, sessionID);
        }

        protected override int BaseIndex(Effect item) {
            if (!myOwner.Equals(item.Owner)) {
                return -1;
            }
            return item.Index;
        }

        protected override int BaseAdd(Effect item) {
            return item.AddSelf(myOwner);
        }

        protected override bool BaseRemove(Effect item) {
            if (!myOwner.Equals(item.Owner)) {
                return false;
            }
            // With a positive minimum, removal is refused once the count is at or below that
            // minimum. For example, with a minimum of 1 and a count of 1, removal returns false.
            if (0 < myMinEffectCount && GetCount() <= myMinEffectCount) {
                return false;
            }
            return item.RemoveSelf();
        }

        public override void /// Inserts an item into the collection at the specified index.
        Insert(/// Inserts an item into the collection at the specified index.
        int index, /// Inserts an item into the collection at the specified index.
        Effect item) {
            // The owner may place the effect at a different index than requested; the actual index
            // is discarded here.
            item.AddSelf(myOwner, index);
        }

        public override void /// Removes all removable items from the collection.
        Clear() {
            int iCount = Count;
            // Stops at index myMinEffectCount, so the first effects up to that count are kept. For
            // example, a count of 5 and a minimum of 1 remove indexes 4 down to 1.
            for (int index = iCount - 1; myMinEffectCount <= index; index--) {
                Remove(GetItem(index));
            }
        }

        public Effect /// Creates an effect based on a plug-in node and adds it to the end of the collection.
        AddEffect(PlugInNode plugIn) {
            Effect retVal = new Effect(plugIn);
            Add(retVal);
            return retVal;
        }
    }

    public abstract class ///Represents a stream on media.
    MediaStream {
        internal const uint INVALID_STREAM_ID = 0;

        protected readonly Project myProject;
        protected readonly IMediaCOM myCOM;
        protected readonly Media myMedia;
        protected readonly uint myMediaID;
        protected readonly uint myStreamID;
        protected readonly int myListIndex;

        public abstract MediaType MediaType {
            get;
        }

        internal static MediaStream CreateInstance(Project project, Media media, MediaType type, uint mediaID, uint streamID, int listIndex) {
            // Only audio and video types have stream classes; any other type throws.
            switch (type) {
            case MediaType.Audio:
                return new AudioStream(project, media, mediaID, streamID, listIndex);
            case MediaType.Video:
                return new VideoStream(project, media, mediaID, streamID, listIndex);
            default:
                break;
            }
            throw new System.ArgumentException(Vegas.LRZ("errInvalidMediaType"));
        }

        protected MediaStream(Project project, Media media, uint mediaID, uint streamID, int listIndex) {
            myProject = project;
            // Each stream creates its own media COM interface from the project, instead of sharing
            // one with its media.
            project.GetCOM().CreateMediaCOM(out myCOM);
            myMedia = media;
            myMediaID = mediaID;
            myStreamID = streamID;
            myListIndex = listIndex;
        }

        internal uint /// Gets the unique ID of the media.
        MediaID {
            get {
                return myMediaID;
            }
        }

        internal uint /// Gets the ID of the media stream.
        StreamID {
            get {
                return myStreamID;
            }
        }

        internal bool /// Gets a value that indicates whether this object's owner has the specified identifier.
        IsOwner(uint mediaID) {
            return mediaID == myMediaID;
        }

        protected bool /// Determines whether this object is equal to the specified object.
        MembersEqual(MediaStream that) {
            // Stream ID 0 never matches by members, so invalid streams are equal only by
            // reference.
            return myStreamID == that.myStreamID && myMediaID == that.myMediaID && 0 != myStreamID;
        }

        public override int /// Gets a hash code that uniquely identifies the current object.
        GetHashCode() {
            // Packs both 32-bit IDs into one 64-bit value before hashing. For example, media ID 2
            // and stream ID 5 give 0x0000000200000005.
            return ((((ulong)myMediaID << 32) | myStreamID)).GetHashCode();
        }

        public override bool /// Determines whether this object is equal to the specified object.
        Equals(object that) {
            if (!(that is MediaStream)) {
                return false;
            }
            if (object.ReferenceEquals(this, that)) {
                return true;
            }
            return MembersEqual(/// Determines whether this object is equal to the specified object.
            (MediaStream)that);
        }

        public static bool /// Determines whether the two specified objects are equal.
        operator == (MediaStream a, MediaStream b) {
            if (object.ReferenceEquals(a, b)) {
                return true;
            }
            if (null == (MediaStream)a || null == (MediaStream)b) {
                return false;
            }
            return a.MembersEqual(b);
        }

        public static bool /// Determines whether the two specified objects are not equal.
        operator != (MediaStream a, MediaStream b) {
            if (object.ReferenceEquals(a, b)) {
                return false;
            }
            if (null == (MediaStream)a || null == (MediaStream)b) {
                return true;
            }
            return !a.MembersEqual(b);
        }

        public Media /// Gets the parent media object of the media stream.
        Parent {
            get {
                return myMedia;
            }
        }

        public int /// Gets the position of the media stream in its owner's collection.
        Index {
            get {
                // This is the index captured when the stream was created, not a live lookup.
                return myListIndex;
            }
        }

        public Timecode /// Gets the offset time of the stream in the file represented by the media.
        Offset {
            get {
                long offsetNanos = 0;
                long lengthNanos = 0;
                // The offset and the length come from one call; each property keeps only its own
                // half.
                myCOM.GetStreamRegion(myMediaID, myStreamID, out offsetNanos, out lengthNanos);
                return ProjectTimecode.FromNanos(myProject, offsetNanos);
            }
        }

        public Timecode /// Gets the valid length of the media stream.
        Length {
            get {
                long offsetNanos = 0;
                long lengthNanos = 0;
                myCOM.GetStreamRegion(myMediaID, myStreamID, out offsetNanos, out lengthNanos);
                return ProjectTimecode.FromNanos(myProject, lengthNanos);
            }
        }

        public string /// Gets the four-character code that identifies the media stream format type used in video streams.
        FormatFourCCString {
            get {
                string retval;
                myCOM.GetStreamCodecFourCC(myMediaID, myStreamID, out retval);
                return retval;
            }
        }

        public string /// Gets a description of the properties of the stream.
        StreamInfoText {
            get {
                string retval;
                myCOM.GetStreamAttributesText(myMediaID, myStreamID, out retval);
                return retval;
            }
        }

        public bool /// Determines whether the media stream is offline.
        IsOffline {
            get {
                bool retval = true;
                myCOM.GetStreamIsOffline(myMediaID, myStreamID, out retval);
                return retval;
            }
        }
    }

    public class ///Represents an audio stream on media.
    AudioStream : MediaStream {
        internal AudioStream(Project project, Media media, uint mediaID, uint streamID, int listIndex) : 
                base(project, media, mediaID, streamID, listIndex) {
        }

        public static bool /// Determines whether the objects are equal.
        operator == (AudioStream a, AudioStream b) {
            // The casts send the comparison to MediaStream's operators, so audio streams compare
            // like any other stream.
            return (MediaStream)a == (MediaStream)b;
        }

        public static bool /// Determines whether the objects are not equal.
        operator != (AudioStream a, AudioStream b) {
            return (MediaStream)a != (MediaStream)b;
        }

        public override bool /// Determines whether this object is equal to the specified object.
        Equals(object obj) {
            return base.Equals(obj);
        }

        public override int /// Gets a hash code that uniquely identifies the current object.
        GetHashCode() {
            return base.GetHashCode();
        }

        public override MediaType /// Gets the type of the medium the media stream object represents.
        MediaType {
            get {
                return Sony.Vegas.MediaType.Audio;
            }
        }

        public uint /// Gets the audio sample rate of the media stream.
        SampleRate {
            get {
                uint sampleRate = 0;
                myCOM.GetStreamAudioSampleRate(myMediaID, myStreamID, out sampleRate);
                return sampleRate;
            }
        }

        public uint /// Gets the audio bit depth of the media stream.
        BitDepth {
            get {
                uint depth = 0;
                myCOM.GetStreamAudioBitDepth(myMediaID, myStreamID, out depth);
                return depth;
            }
        }

        public int /// Gets the number of channels in the media stream.
        Channels {
            get {
                int channels = 0;
                myCOM.GetStreamAudioChannels(myMediaID, myStreamID, out channels);
                return channels;
            }
        }

        public string /// Gets a summary of technical details such as sample rate, bit depth, and number of channels of the media stream.
        Format {
            get {
                string text = null;
                myCOM.GetStreamAudioFormat(myMediaID, myStreamID, out text);
                return text;
            }
        }

        public long /// Gets the average data rate of the audio samples in the media stream.
        AverageDataRate {
            get {
                long rate = 0;
                myCOM.GetStreamAudioDataRate(myMediaID, myStreamID, out rate);
                return rate;
            }
        }
    }
}
