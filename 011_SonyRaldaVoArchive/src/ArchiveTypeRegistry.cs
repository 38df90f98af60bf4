/*
 * A process-wide singleton that maps names to archive types and keeps their registration order.
 * Every read and write locks the dictionary, and the name and value lists are copies.
 */
using System.Collections.Generic;

namespace Sony.RaldaVo.Archive {
  public sealed class ArchiveTypeRegistry {
    private static readonly ArchiveTypeRegistry instance = new ArchiveTypeRegistry();

    public static ArchiveTypeRegistry Instance {
      get { return instance; }
    }
    private readonly IList<string> typeOrder = new List<string>();
    private readonly IDictionary<string, IArchiveType> types = new Dictionary<string, IArchiveType>();

    public IList<string> Names {
      get {
        lock(types) {
          return new List<string>(typeOrder);
        }
      }
    }

    public IList<IArchiveType> Values {
      get {
        lock (types) {
          var values = new List<IArchiveType>();
          foreach (var name in typeOrder)
              values.Add(this[name]);
          return values;
        }
      }
    }

    /// <summary>
    /// An unknown name in the getter throws KeyNotFoundException.
    /// </summary>
    public IArchiveType this[string name] {
      get {
        lock(types) {
          return types[name];
        }
      }
      set {
        lock(types) {
          // Assigning null removes the entry and its place in the order.
          if (value == null) {
            if (types.Remove(name))
              typeOrder.Remove(name);
          }
          else {
            // Replacing an existing name keeps its original position: register A, then B, then A
            // again, and the order stays A, B.
            if (! types.ContainsKey(name))
              typeOrder.Add(name);
            types[name] = value;
          }
        }
      }
    }
  }
}
