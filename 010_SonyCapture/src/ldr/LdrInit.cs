using System;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using System.Globalization;
using System.Resources;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;

namespace ldr { // ldr - local defined resources

	/// <summary>
	/// Applies embedded .resources for the current culture to a form's fields by reflection, much
	/// as designer code would, so a form can be localized after it is built.
	/// </summary>
	public class LdrInit {
		public LdrInit() {
		}
		/// <summary> Used to localize a form or dialog </summary>
		public static void load_resources(object objForm)
		{
			try{
				// Don't want  interim updates
				if ( objForm is System.Windows.Forms.Control )
					((System.Windows.Forms.Control)objForm).SuspendLayout();
				try{
					Type frmType = objForm.GetType();
					MethodInfo methGet = null;
					// get the resources for this class
					// The following lines return the resources that apply
					// to the current language.
					CultureInfo ci = Thread.CurrentThread.CurrentCulture;
					// Looks for "<FullName>.<culture>.resources" first, then falls back to the
					// neutral "<FullName>.resources", for example "MyApp.MainForm.de-DE.resources"
					// and then "MyApp.MainForm.resources".
					string name = frmType.FullName + "." + ci.Name + ".resources";
					System.IO.Stream strm = frmType.Assembly.GetManifestResourceStream(name);
					if (strm == null)
					{
						strm = frmType.Assembly.GetManifestResourceStream(frmType.FullName + ".resources");
					}

					if (strm == null) 
					{
						// With no resource stream the form keeps its default resources; the
						// finally block still resumes layout.
						return;
					}
					ResourceSet set =  new System.Resources.ResourceSet(strm);

					IDictionaryEnumerator rse = set.GetEnumerator();
					// Cache the resources for when we do apply them
					Hashtable ht = new Hashtable();
					while (rse.MoveNext())
					{
						// Hashtable.Add throws on a duplicate key, which the outer catch swallows,
						// so no resources are applied.
						ht.Add(rse.Key, rse.Value);
					}
					if (ht.Count == 0) 
					{
						return;
					}

					// Gather up the fields we need to populate by reflection
					FieldInfo[] fi;
					// Field counting stops before Component, so fields declared by Component or
					// its bases are never collected.
					if ( objForm is Component )
					{
						// GetFields with DeclaredOnly does not return base class members,
						// so we iterate down the chain if we're working with
						// a component
						int cFields = 0;
						Type mytype = frmType;
						while (mytype != null)
						{
							FieldInfo[] fis = mytype.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
							cFields += fis.Length;
							mytype = mytype.BaseType; 
							if ( mytype == typeof(Component) )
								break;
						}
						// allocate a buffer for the composite # of fields
						fi = new FieldInfo[cFields];
						// and fill it
						mytype = frmType;
						// The second pass must walk the same chain in the same order as the
						// counting pass, or the array size and the fill count would not match.
						cFields = 0;
						while (mytype != null)
						{
							FieldInfo[] fis = mytype.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
							for ( int k=0; k<fis.Length; k++ )
							{
								fi[cFields] = fis[k];
								cFields++;
							}
							mytype = mytype.BaseType; 
							if ( mytype == typeof(Component) )
								break;
						}
					}
					else
						fi = frmType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
					// This code is working on controls which containe other controls,
					// so the containing controls layout must be suspended to prevent interim updates
					for (int k=0; k < fi.Length; k++)
					{
						FieldInfo f = fi[k];
						// Suspends only container controls here; the matching resume loop below
						// uses the same test, so the two loops must stay in step.
						if ( f.FieldType.IsClass )
						{
							object o = f.GetValue(objForm);
							if ( o != null && o is System.Windows.Forms.Control )
							{
								Control c = (Control)o;
								if ( c.Controls.Count > 0 )
									c.SuspendLayout();
							}
						}
					}
					ComponentResourceManager crm = new ComponentResourceManager(frmType);
					for (int k=0; k < fi.Length; k++)
					{
						FieldInfo f = fi[k];
						// Fields marked [NonSerialized] are skipped.
						if ( !f.IsNotSerialized )
						{
							if ( f.FieldType.IsClass )
							{
								object o = f.GetValue(objForm);
								if ( o != null )
								{
									// we need the control's name!
									PropertyInfo p = o.GetType().GetProperty("Name", typeof(string));
									string sName = null;
									if ( p != null )
									{
										try
										{
											sName = (string)p.GetValue(o, null);
										}
										catch
										{	// ignore: fall back to the other ways of finding a name
										}
									}
									// secondary possibility: the "name" has set specifically for us
									if ( sName == null || sName == "" )
									{
										// Looks for a property on the form whose getter returns
										// this same instance, and uses the property name as the
										// resource key.
										PropertyInfo[] props = frmType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
										for ( int j = 0; j < props.Length; j++ )
										{
											methGet = props[j].GetGetMethod(true);
											if ( methGet != null 
												&& methGet.ReturnType == o.GetType() 
												&& methGet.GetParameters().Length == 0 )
											{
												// The getter is invoked, so any property with a
												// matching return type runs its side effects here.
												object oVal = methGet.Invoke(objForm, null);
												if ( oVal == o )
												{
													sName = props[j].Name;
													break;
												}
											}
										}
									}
									// if nothing else works, just use fieldname
									if ( sName == null || sName == "" )
										sName = f.Name;

									if ( sName != null && sName != "" )
									{
										crm.ApplyResources(o, sName);
										// we also have to deal with collections
										PropertyDescriptorCollection props = TypeDescriptor.GetProperties(o);
										for ( int m = 0; m < props.Count; m++ )
										{
											PropertyDescriptor prop = props[m];
											if ( prop.SerializationVisibility == DesignerSerializationVisibility.Content )
											{ // it's a collection
												object oColl = prop.GetValue(o);
												if ( oColl is IList )
												{
													for ( int n=0; n < ((IList)oColl).Count; n++ )
													{
														// Collection items are keyed as "name.Prop" for
														// index 0 and "name.Prop1", "name.Prop2" and so on
														// after it, for example "listBox1.Items" and then
														// "listBox1.Items1".
														string s = sName + '.' + prop.Name;
														if ( n > 0 )
															s += n.ToString();
														// Items without a resource entry keep their current
														// value.
														if ( ht.ContainsKey(s) )
														{
															object itemValue = crm.GetObject(s);
															try
															{
																((IList)oColl)[n] = itemValue;
															}
															catch // this logic will fail when the IList is readonly, ignore 
															{}
														}
													}
												}
											}
										}
									} // if a name
								} // if object is not null
							} // if object is class
						} // if it is serialized
					} // for each control
					// Not everything has a "$this", so ignore any error this generates
					try
					{
						// Runs after the child fields so form-level values ("$this.*") are applied
						// last.
						crm.ApplyResources(objForm, "$this");
					}
					catch
					{}
					// applying resources will also set $this.AutoScaleDimensions
					// which will kill off the scaling logic, so reset it
					if ( ht.ContainsKey("$this.AutoScaleDimensions") )
					{
						// A stored Size is converted to SizeF, so Width 6 and Height 13 become
						// 6.0F and 13.0F; other value types are left as ApplyResources set them.
						object o = crm.GetObject("$this.AutoScaleDimensions");
						if ( o is System.Drawing.Size )
							((ContainerControl)objForm).AutoScaleDimensions = new SizeF(((Size)o).Width, ((Size)o).Height);
					}
					// and then resume the containing controls
					for (int k = fi.Length-1; k >=0; k--)
					{
						FieldInfo f = fi[k];
						if ( f.FieldType.IsClass )
						{
							object o = f.GetValue(objForm);
							if ( o != null && o is System.Windows.Forms.Control )
							{
								Control c = (Control)o;
								if ( c.Controls.Count > 0 )
								{
									c.ResumeLayout(false);
									c.PerformLayout();
								}
							}
						}
					}
				}
				finally
				{
					// Control layouts may have been suspended while things were messed with
					// but we need to unsuspend them cleanly--even in the event of an exception!
					if ( objForm is System.Windows.Forms.Control )
						((System.Windows.Forms.Control)objForm).ResumeLayout(false);
				}
			}
			catch
			{
				// If nothing works (ie, an ldr dll/resource isn't available, etc)
				// just ignore this step, and run the form using the default resources.
			}
		}
	}
}
