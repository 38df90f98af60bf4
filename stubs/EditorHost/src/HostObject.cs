// Stands in for the native editor's COM objects: every host object is reached from the editor's
// own domain and from the script domain, so each is a MarshalByRefObject that lives as long as
// the editor does.
using System;

namespace EditorHost
{
    public abstract class HostObject : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
