/*
 * Applies the embedded resources of an object's runtime type to the object and its fields, looking
 * for a culture-specific .resources stream before the neutral one. Every class-typed field gets
 * the resource keys of its Name property, of an owner property returning it, or of the field name.
 * Next come content-serialized lists inside those fields, then the object itself as "$this".
 * Layout is suspended on the object and on fields that hold child controls, and resumed in reverse
 * order at the end. Any exception is swallowed.
 */
using System;
using System.IO;
using System.Resources;
using System.Collections;
using System.Reflection;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace ldr
{
    public class ResourceLoader
    {
        public static void load_resources(Object a)
        {
            try
            {
                // Paired with the ResumeLayout in the finally below, which also runs on the early
                // returns.
                if (a is Control)
                    ((Control)a).SuspendLayout();
                try
                {
                    Type type = a.GetType();
                    MethodInfo method = null;
                    // A type Foo.Bar under culture de-DE tries "Foo.Bar.de-DE.resources" first and
                    // then "Foo.Bar.resources"; the invariant culture's empty name makes the first
                    // try "Foo.Bar..resources".
                    System.Globalization.CultureInfo culture =
                    System.Threading.Thread.CurrentThread.CurrentCulture;
                    StringBuilder sb = new StringBuilder(type.FullName);
                    sb.Append('.');
                    sb.Append(culture.Name);
                    sb.Append(".resources");
                    Stream st = type.Assembly.GetManifestResourceStream(sb.ToString());
                    if (st == null)
                    {
                        sb = new StringBuilder(type.FullName);
                        sb.Append('.');
                        sb.Append("resources");
                        st = type.Assembly.GetManifestResourceStream(sb.ToString());
                    }

                    if (st == null)
                        return;

                    ResourceSet rs = new ResourceSet(st);
                    IDictionaryEnumerator ide = rs.GetEnumerator();
                    // Copy of all keys, used later only to skip list items that have no entry.
                    Hashtable sl = new Hashtable();
                    while (ide.MoveNext())
                        sl.Add(ide.Key, ide.Value);
                    if (sl.Count == 0)
                        return;
                    FieldInfo[] fi;
                    // For components, gathers the instance fields declared on every class from the
                    // runtime type up to, but not including, Component, framework base classes
                    // included. The first pass counts them to size the array and the second pass
                    // fills it.
                    if (a is Component)
                    {
                        int fc = 0;
                        Type bt = type;
                        while (bt != null)
                        {
                            FieldInfo[] bfi = bt.GetFields(BindingFlags.DeclaredOnly |
                                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                            fc = fc + bfi.Length;
                            bt = bt.BaseType;
                            if (bt == typeof(Component))
                                break;
                        }
                        fi = new FieldInfo[fc];
                        bt = type;
                        fc = 0;
                        while (bt != null)
                        {
                            FieldInfo[] bfi = bt.GetFields(BindingFlags.DeclaredOnly |
                                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                            for (int bfic = 0; bfic < bfi.Length; bfic++)
                            {
                                fi[fc] = bfi[bfic];
                                fc++;
                            }
                            bt = bt.BaseType;
                            if (bt == typeof(Component))
                                break;
                        }
                    }
                    else
                    {
                        // Other objects use only the fields declared on their own runtime type.
                        fi = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic |
                            BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    }
                    for (int fii = 0; fii < fi.Length; fii++)
                    {
                        FieldInfo t = fi[fii];
                        // IsClass is false for value types and for interface-typed fields, such as
                        // one declared as IContainer, so those are never touched.
                        if (!t.FieldType.IsClass)
                            continue;
                        Object v = t.GetValue(a);
                        if (v != null)
                        {
                            if (v is Control && ((Control)v).Controls.Count> 0)
                                ((Control)v).SuspendLayout();
                        }
                    }
                    ComponentResourceManager crs = new ComponentResourceManager(type);
                    for (int n = 0; n < fi.Length; n++)
                    {
                        FieldInfo t = fi[n];
                        if (t.IsNotSerialized) continue;
                        if (!t.FieldType.IsClass)
                            continue;
                        Object v = t.GetValue(a);
                        if (v == null)
                            continue;
                        String pn = null;
                        // The string Name property, when present and readable, names the key
                        // prefix; exceptions from the getter are ignored.
                        PropertyInfo pi = v.GetType().GetProperty("Name",
                            typeof(String));
                        if (pi != null)
                        {
                            try
                            {
                                pn = (String)pi.GetValue(v, null);
                            }
                            catch { }
                        }
                        if ((pn == null) || (pn == ""))
                        {
                            // Failing that, it looks for a property declared on the owner whose
                            // getter takes no arguments, has exactly the field value's runtime
                            // type and returns the very same instance.
                            PropertyInfo[] pia = type.GetProperties(BindingFlags.Public |
                                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                            for (int p = 0; p < pia.Length; p++)
                            {
                                method = pia[p].GetGetMethod(true);
                                if (method != null && method.ReturnType == v.GetType() && method.GetParameters().Length == 0)
                                {
                                    Object pval = method.Invoke(a, null);
                                    if (pval == v)
                                    {
                                        pn = pia[p].Name;
                                        break;
                                    }
                                }
                            }
                        }
                        // The field name is the last resort, e.g. "timer1".
                        if ((pn == null) || (pn == ""))
                            pn = t.Name;
                        if (!((pn == null) || (pn == "")))
                        {
                            // Sets each property that has a key of the form "name.Property".
                            crs.ApplyResources(v, pn);
                            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(v);
                            for (int p = 0; p < pdc.Count; p++)
                            {
                                PropertyDescriptor pd = pdc[p];
                                // List items use the key "name.Prop" for index 0 and "name.Prop1",
                                // "name.Prop2" and so on after that; items without a key are
                                // skipped and items that refuse the new value are left unchanged.
                                if (pd.SerializationVisibility == DesignerSerializationVisibility.Content)
                                {
                                    Object pdv = pd.GetValue(v);
                                    if (pdv is IList)
                                    {
                                        for (int itemIndex = 0; itemIndex < ((IList)pdv).Count; itemIndex++)
                                        {
                                            StringBuilder keyBuilder = new StringBuilder(pn);
                                            keyBuilder.Append('.');
                                            keyBuilder.Append(pd.Name);
                                            if (itemIndex > 0) keyBuilder.Append(itemIndex.ToString());
                                            String vn = keyBuilder.ToString();
                                            if (!sl.ContainsKey(vn)) continue;
                                            Object rsv = crs.GetObject(vn);
                                            try
                                            {
                                                ((IList)pdv)[itemIndex] = rsv;
                                            }
                                            catch { }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    try
                    {
                        crs.ApplyResources(a, "$this");
                    }
                    catch { }

                    // The value is stored as a Size and converted to SizeF; the cast needs a
                    // ContainerControl, and for any other object the exception ends the call
                    // through the outer handler.
                    if (sl.ContainsKey("$this.AutoScaleDimensions"))
                    {
                        Object o = crs.GetObject("$this.AutoScaleDimensions");
                        if(o is Size)
                            ((ContainerControl)a).AutoScaleDimensions = new SizeF(((Size)o).Width, (float)((Size)o).Height);
                    }
                    // Resumes and lays out, last field first, the controls that have children, the
                    // reverse of the suspend pass above.
                    for (int n = (fi.Length - 1); n >= 0; n--)
                    {
                        FieldInfo t = fi[n];
                        if (!t.FieldType.IsClass)
                            continue;
                        Object v = t.GetValue(a);
                        if (v is Control && ((Control)v).Controls.Count > 0)
                        {
                            ((Control)v).ResumeLayout(false);
                            ((Control)v).PerformLayout();
                        }
                    }
                }
                finally { if (a is Control) ((Control)a).ResumeLayout(false); }
            }
            catch {
            }
        }
    }
}
