/*
 * Presents a plug-in's presets as a fixed, read-only list whose count and names are fetched from
 * the COM node on every access. Each read builds a new EffectPreset carrying the node, its index
 * and its name.
 */
using System;
namespace Sony.Vegas {
  public class EffectPreset {
    private IPlugInNodeCOM myCOM;
    private int myIndex;
    private string myName;
    internal EffectPreset(IPlugInNodeCOM context, int index, string name) {
      myCOM = context;
      myIndex = index;
      myName = name;
      // A null name from COM becomes an empty string, so Name and ToString never return null.
      if (myName == null)
        myName = String.Empty;
    }
    internal IPlugInNodeCOM COM {
      get {
        return myCOM;
      }
    }
    public string Name {
      get {
        return myName;
      }
    }
    public int Index {
      get {
        return myIndex;
      }
    }
    public override string ToString() {
      return myName;
    }
  }
  public class EffectPresets : BaseList<EffectPreset> {
    private IPlugInNodeCOM myCOM;
    internal EffectPresets(IPlugInNodeCOM context) {
      myCOM = context;
    }
    internal bool IsValid() {
      if (null == myCOM)
        return false;
      return true;
    }
    internal void Validate() {
      if (!IsValid())
        throw new ApplicationException(Vegas.LRZ("errInvalidPresets"));
    }
    protected override int GetCount() {
      Validate();
      int count = 0;
      myCOM.GetPresetCount(out count);
      return count;
    }
    protected override EffectPreset GetItem(int index) {
      Validate();
      string name;
      myCOM.GetPresetName(index, out name);
      return new EffectPreset(myCOM, index, name);
    }
    public sealed override bool IsFixedSize {
      get { return true; }
    }
    public sealed override bool IsReadOnly {
      get { return true; }
    }
  }
}
