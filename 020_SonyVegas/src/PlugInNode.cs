using System;
using System.Runtime.InteropServices;
namespace Sony.Vegas {
  /// <summary>
  /// A node is also the list of its children. GetItem wraps a new instance each time, so node
  /// comparisons use ClassID rather than the reference.
  /// </summary>
  public class PlugInNode : BaseList<PlugInNode> {
    internal const uint INVALID_NODE_ID = 0;
    private const uint PLUGINNODE_FLAG_VIDEO        = 0x00001U; // It's a VIDEO node
    private const uint PLUGINNODE_FLAG_CONTAINER    = 0x00002U; // It's a CONTAINER node.
    private const uint PLUGINNODE_FLAG_READONLY     = 0x00004U; // It's a READ-ONLY node
    private const uint PLUGINNODE_FLAG_FERTILE      = 0x00008U; // It CAN HAVE children but may have none.
    private const uint PLUGINNODE_FLAG_EXPANDED     = 0x00010U; // if PLUGINNODE_FLAG_CONTAINER, this flag indicates whether or
    private const uint PLUGINNODE_FLAG_DISABLED     = 0x00020U; // It's disabled (non-existant)
    private const uint PLUGINNODE_FLAG_SELECTED     = 0x00040U; // You can select the node (Suppressed for non-containers,
    private const uint PLUGINNODE_FLAG_PACKAGE      = 0x00080U; // It's a "package"
    private const uint PLUGINNODE_FLAG_AUTOMATABLE  = 0x00100U; // It's can be automated/keyframed
    private const uint PLUGINNODE_FLAG_SHORTNAME    = 0x00200U; // It has a "short" name (e.g for plug-in channel mappings)
    private readonly IPlugInNodeCOM myCOM;
    private string myName;
    private string myUniqueID;
    private bool myAttemptedOFX;
    private OFXPlugIn myOFXPlug;
    private Guid myClassID = Guid.Empty;

    /// <summary>
    /// Only this constructor rejects a null handle. The name and IDs are fetched lazily from it.
    /// </summary>
    internal PlugInNode(IPlugInNodeCOM com) {
      if (null == com)
        throw new ArgumentNullException();
      myCOM = com;
    }
    /// <summary>
    /// A non-null uniqueID here means FetchID never queries COM, so the given class ID stays as
    /// passed.
    /// </summary>
    internal PlugInNode(IPlugInNodeCOM com, Guid classID, string uniqueID) {
      myCOM = com;
      myClassID = classID;
      myUniqueID = uniqueID;
    }
    internal IPlugInNodeCOM COM {
      get {
        return myCOM;
      }
    }
    protected override int GetCount() {
      int count = 0;
      myCOM.GetCount(out count);
      return count;
    }
    protected override PlugInNode GetItem(int index) {
      IPlugInNodeCOM childCOM = null;
      myCOM.GetChildByIndex(index, out childCOM);
      // A missing child yields null rather than an exception.
      if (null == childCOM)
        return null;
      return new PlugInNode(childCOM);
    }
    /// <summary>
    /// Equality is by ClassID alone, and it may trigger FetchID on both nodes. Two nodes whose
    /// class ID is Guid.Empty compare equal.
    /// </summary>
    protected bool MembersEqual(PlugInNode other) {
      return ClassID == other.ClassID;
    }
    /// <summary>
    /// Hashes the same key Equals compares, so equal nodes share a hash.
    /// </summary>
    public override int GetHashCode() {
      return ClassID.GetHashCode();
    }
    public override bool Equals(object obj) {
      if (ReferenceEquals(obj, this))
        return true;
      if (ReferenceEquals(obj, null))
        return false;
      if (false == (obj is PlugInNode)) // (nb: this includes the 'null' check)
        return false;
      return MembersEqual((PlugInNode)obj);
    }
    public static bool operator ==(PlugInNode a, PlugInNode b)  {
      if (ReferenceEquals(a, b)) 
        return true;
      if (ReferenceEquals(a, null)) 
        return false;
      if (ReferenceEquals(b, null)) 
        return false;
      return a.MembersEqual(b);
    }
    public static bool operator !=(PlugInNode a, PlugInNode b) {
      if (ReferenceEquals(a, b)) 
        return false;
      if (ReferenceEquals(a, null))  
        return true;
      if (ReferenceEquals(b, null))  
        return true;
      return false == a.MembersEqual(b);
    }
    public sealed override bool IsFixedSize {
      get {
        // Only a fertile node can take new children. Any other node reports a fixed size.
        return false == CanCreateSubnodes;
      }
    }
    public PlugInNode GetChild(int index) {
      return this[index];
    }
    public PlugInNode FindChildByName(string name) {
      // Null or empty names return null without a COM call.
      if (null == name || 0 == name.Length)
        return null;
      IPlugInNodeCOM childCOM = null;
      myCOM.GetChildByName(name, out childCOM);
      if (null == childCOM)
        return null;
      return new PlugInNode(childCOM);
    }
    /// <summary>
    /// Format "B" gives the braced, hyphenated form, uppercased here to match the stored unique ID.
    /// The two Find methods call each other only across the audio/video split, so they cannot loop.
    /// </summary>
    public PlugInNode FindChildByClassID(Guid classID) {
      // Video Fx children are registered by UniqueID rather than GUID, because
      // they're all registered with the Video Fx Categories
      if (true == IsVideo)
        return FindChildByUniqueID(classID.ToString("B").ToUpper());

      IPlugInNodeCOM childCOM = null;
      myCOM.GetChildByClassID(classID, out childCOM);
      if (null == childCOM)
        return null;
      return new PlugInNode(childCOM);
    }
    public PlugInNode FindChildByUniqueID(string uniqueID) {
      // Note: VideoFx and generator plugins used to have non-GUID IDs, as did arbitrary 
      // COM objects -- therefore it was reasonable for that case to check for a GUID and 
      // redirect to the FindChildByClassID logic.   There are no more non-normal video 
      // plugins: all IDs are proper guids in canonical form, and so handling is simpler.
      IPlugInNodeCOM childCOM = null;
      // An audio child is found by class ID, so the string must parse as a GUID. A null or
      // malformed string returns null instead of throwing.
      if (true == IsAudio) {
        try {
            Guid classID = new Guid(uniqueID);
            return FindChildByClassID(classID);
        }
        catch {  // (exception if guid invalid)
            return null;
        }
      }
      
      myCOM.GetChildByUniqueID(uniqueID, out childCOM);
      if (null == childCOM)
        return null;
      return new PlugInNode(childCOM);
    }
    public PlugInNode GetChildByName(string val) {
      return FindChildByName(val);
    }
    public PlugInNode GetChildByClassID(Guid val) {
      return FindChildByClassID(val);
    }
    public PlugInNode GetChildByUniqueID(string val) {
      return FindChildByUniqueID(val);
    }
    public string Name {
      get {
        // The name is cached after the first fetch. A null from COM leaves nothing cached, so the
        // next read asks again.
        if (null == myName)
          myCOM.GetName(out myName);
        return myName;
      }
    }
    /// <summary>
    /// Both IDs come from one call, guarded only on the unique ID, so a class ID set without a
    /// unique ID gets overwritten.
    /// </summary>
    private void FetchID() {
      if (null == myUniqueID)
        myCOM.GetClassID(out myClassID, out myUniqueID);
    }
    /// <summary>
    /// Reads the cached fields without calling FetchID, so it only reflects IDs that are already
    /// loaded.
    /// </summary>
    private bool ValidateClassID() {
      if (string.IsNullOrEmpty(myUniqueID))
        return false;
      // Note: Because OFX unique IDs are arbitrary string, a plugin can have
      // looked like a guid but had Guid.Empty as its classID.  This is why we need to check
      // IsOFX before attempting to parse a guid out of the plugin's unique ID.
      if (IsOFX)
        return (Guid.Empty == myClassID && false == string.IsNullOrEmpty(myUniqueID));
      else
        return (myClassID.ToString("B").ToUpper() == myUniqueID);     // nb: unique ID == uppercase guid for native regular video generators.
    }
    public string UniqueID {
      get {
        FetchID();
        return myUniqueID;
      }
    }
    public Guid ClassID {
      get {
        FetchID();
        return myClassID;
      }
    }
    public bool IsVideo {
      get {
        return CheckFlags(PLUGINNODE_FLAG_VIDEO);
      }
    }
    /// <summary>
    /// Any node without the video flag counts as audio, containers included.
    /// </summary>
    public bool IsAudio {
      get {
        return false == CheckFlags(PLUGINNODE_FLAG_VIDEO);
      }
    }
    public bool IsContainer {
      get {
        return CheckFlags(PLUGINNODE_FLAG_CONTAINER);
      }
    }
    public override bool IsReadOnly {
      get {
        return CheckFlags(PLUGINNODE_FLAG_READONLY);
      }
    }
    public bool CanCreateSubnodes {
      get {
        return CheckFlags(PLUGINNODE_FLAG_FERTILE);
      }
    }
    public bool IsDisabled {
      get {
        return CheckFlags(PLUGINNODE_FLAG_DISABLED);
      }
    }
    public bool IsPackage {
      get {
        return CheckFlags(PLUGINNODE_FLAG_PACKAGE);
      }
    }
    public bool IsAutomatable {
      get {
        return CheckFlags(PLUGINNODE_FLAG_AUTOMATABLE);
      }
    }
    public bool IsOFX {
      get {
        return null != OFXPlugIn;
      }
    }
    /// <summary>
    /// The lookup runs only once. The flag is set before the early returns, so a null result is
    /// also kept, and later calls return the null field.
    /// </summary>
    public OFXPlugIn OFXPlugIn {
      get {
        if (false == myAttemptedOFX) {
          myAttemptedOFX = true;
          if (false == IsVideo) {
            return null; // no AUDIO-based OFX plugins supported
          }
          IOFXPlugCOM ofxCOM = myCOM as IOFXPlugCOM;
          if (null == ofxCOM) {
            return null;
          }
          myOFXPlug = new OFXPlugIn(ofxCOM);
        }
        return myOFXPlug;
      }
    }
    /// <summary>
    /// Flags are queried from COM on every property read and never cached.
    /// </summary>
    private bool CheckFlags(uint mask) {
      uint flags = 0;
      myCOM.GetFlags(out flags);
      return (0 != (flags & mask));
    }
    internal string GetMetaPath() {
      string path = null;
      myCOM.GetMetaPath(out path);
      return path;
    }
    public EffectPresets Presets {
      get {
        // Each access builds a new presets view sharing this node's COM handle.
        return new EffectPresets(myCOM);
      }
    }
  }
}
