namespace ldr
{
	using System;
	using System.IO;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Resources;
	using System.Reflection;
	using System.Globalization;
	using System.Threading;
    using System.Windows.Forms;

	/// <summary>
	/// Gives out-of-the-box capability to easily load resources onto a component. For example this
	/// loads all the icons from the resource into buttons. Put this in each forms constructor after
	/// the call to InitializeComponent().
	/// </summary>
	/// <example>
    ///		components = new System.ComponentModel.Container();	
    ///	    localization.load_resources( this );
	/// </example>
	/// <example>
	///     Note: in some cases it was found you had to call load_resources again, after any code
	///     that might reset the cursors. If you call it twice in that case then the resource is only
	///     loaded the second time.
	/// </example>
	/// <remarks>
	/// Make adjustments or code changes to this class to make loading localized resources easier
	/// for your application.
	/// </remarks>
	public class localization 
	{ 
        ///<summary> 
		/// Load the resource manager associated with the component
		///</summary>
		public static void load_resources( object c ) 
		{ 
			// Any failure is swallowed by the outer catch, so a form without usable resources
			// still opens.
			try
			{
				// Suspend the component's layout
				if( c is Control )
					((Control)c).SuspendLayout();
				    
				try 
				{
					Type t = c.GetType(); 
					MethodInfo mInfo = null;
					CultureInfo cInfo = Thread.CurrentThread.CurrentCulture;
					
					// The culture-specific stream is tried first, e.g.
					// "MyApp.MainForm.de-DE.resources", then the neutral
					// "MyApp.MainForm.resources".
					String fullResourceName = t.FullName + "." + cInfo.Name + ".resources";

					System.IO.Stream resStream = t.Assembly.GetManifestResourceStream(fullResourceName);

					if( resStream == null )
					{
						resStream = t.Assembly.GetManifestResourceStream(t.FullName + ".resources");
					}

					if( resStream == null ) 
					{
						// This return still runs the finally, so the form's own layout is resumed.
						return;
					}
				    
					ResourceSet resSet = new ResourceSet(resStream);
					System.Collections.IDictionaryEnumerator dic = resSet.GetEnumerator();
					Hashtable resources = new Hashtable();

					while( dic.MoveNext() ) 
					{
						// Hashtable.Add throws on a duplicate key, which the outer catch turns
						// into loading nothing.
						resources.Add(dic.Key, dic.Value);
					}
				    
					// The key table is used only to check that a key exists; the values are loaded
					// later through ComponentResourceManager.
					if( resources.Count == 0 ) 
					{
						return;
					}
				    
					FieldInfo[] fInfos;
					// For components, fields are collected from each type in the hierarchy down to
					// Component; DeclaredOnly keeps each field from being listed twice.
					if( c is Component ) 
					{
						// The first pass only counts fields, so the array can be sized before the
						// second pass fills it in the same order.
						int count = 0;
						Type currentType = t;
						while( currentType != null ) 
						{
							FieldInfo[] currentFInfos = currentType.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
							count += currentFInfos.Length;
							currentType = currentType.BaseType;

							// Fields declared on Component and its base types are never collected.
							if( currentType == typeof(Component) ) 
							{
								break;
							}
						}
					    
						fInfos = new FieldInfo[count];
						currentType = t;
						count = 0;
						while( currentType != null ) 
						{
							FieldInfo[] currentFInfos = currentType.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
							for( int i = 0; i < currentFInfos.Length; ++i ) 
							{
								fInfos[count] = currentFInfos[i];
								count++;
							}
							currentType = currentType.BaseType;

							if( currentType == typeof(Component) ) 
							{
								break;
							}
						}
					}
					else 
					{
						fInfos = t.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
					}

				    // Suspend all controls
				    for( int i = 0; i < fInfos.Length; ++i ) 
					{
						FieldInfo fInfo = fInfos[i];

						if( fInfo.FieldType.IsClass ) 
						{
							object obj = fInfo.GetValue(c);

							if( obj != null && obj is Control )
							{
								// If we have a control which contains child controls
								// them place it also in suspended layout to speed
								// up things even more.
								Control ctrl = (Control)obj;
								// Only controls with children are suspended; the resume loop below
								// uses the same check, so the calls stay paired.
								if( ctrl.Controls.Count > 0 ) 
								{
									ctrl.SuspendLayout();
								}
							}
						}
					}
				
					// Get the resource manager for this object.
					ComponentResourceManager RM = new ComponentResourceManager(t);

					// Load each resource
					for( int i = 0; i < fInfos.Length; ++i ) 
					{
						FieldInfo fInfo = fInfos[i];
						// Fields marked NonSerialized are skipped when applying resources but are
						// still suspended and resumed.
						if( !fInfo.IsNotSerialized && fInfo.FieldType.IsClass ) 
						{
							// Get the actual object
							object obj = fInfo.GetValue(c);
						
							if( obj != null ) 
							{ 
								
								// try getting the name of the object
								PropertyInfo prop = obj.GetType().GetProperty("Name", typeof(string));
								string name = null;
								if( prop != null ) 
								{
									try 
									{
										name = (string)prop.GetValue( obj, null );
									}
									catch 
									{
									}
								}
							
								// if we couldn't get the name, search through
								// all the properties of the object and try to
								// find a property that returns the current
								// object
								if( name == null || name == "" ) 
								{
									PropertyInfo[] props = t.GetProperties(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
									for( int j = 0; j < props.Length; ++j ) 
									{
										mInfo = props[j].GetGetMethod(true);
										if( mInfo != null ) 
										{
											if( mInfo.ReturnType == obj.GetType() && mInfo.GetParameters().Length == 0 ) 
											{
												object value = mInfo.Invoke( c, null );
												if( value == obj ) 
												{
													name = props[j].Name;
													break;
												}
											}
										}
									}
								}
								
								// if we still didn't get the name, fall back
								// to the field name
								if( name == null || name == "" ) 
								{
									name = fInfo.Name;
								}

								if ( name != null && name != "" ) 
								{
									RM.ApplyResources( obj, name );
							
									PropertyDescriptorCollection descs = TypeDescriptor.GetProperties(obj);
									for (int j=0; j<descs.Count; j++ ) 
									{
										PropertyDescriptor desc = descs[j];
										if( desc.SerializationVisibility == DesignerSerializationVisibility.Content ) 
										{
											object ctl = desc.GetValue( obj );
											if (ctl is IList ) 
											{
												IList list = (IList)ctl;
												for (int k=0; k < list.Count; k++) 
												{
													// Collection items use keys such as
													// "comboBox1.Items", "comboBox1.Items1",
													// "comboBox1.Items2"; the first item has no index.
													string itemName = name + '.' + desc.Name;
													if (k > 0) 
													{
														itemName += k.ToString();
													}

													if( resources.ContainsKey( itemName )) 
													{
														object value = RM.GetObject( itemName );
														try 
														{
															// Lists that are read-only or fixed-size throw here;
															// the item is skipped and loading goes on.
															list[k] = value;
														}
														catch {}
													}
												}
											}
										}
									}
								}
							}	
						}
					} 
				
					try 
					{
						// "$this" names the root object itself in the resources.
						RM.ApplyResources(c, "$this");
					} 
					catch {}

					// If the form is a form, look for "$this.AutoScaleDimensions" in the
					// resources and apply it to the form.
					if( resources.ContainsKey( "$this.AutoScaleDimensions") ) 
					{
						// The cast assumes c is a ContainerControl; otherwise it throws, and the
						// outer catch ends loading before child layouts are resumed.
						Object obj = RM.GetObject( "$this.AutoScaleDimensions" );
						if( obj is Size ) 
						{
							((ContainerControl)c).AutoScaleDimensions = new SizeF( ((Size)obj).Width, ((Size)obj).Height );
						}
					}
				    	    
					// Resume all controls
					for( int i = fInfos.Length - 1; i >= 0; --i ) 
					{
						FieldInfo fInfo = fInfos[i];

						if( fInfo.FieldType.IsClass ) 
						{
							object obj = fInfo.GetValue(c);

							if( obj != null && obj is Control )
							{
								// If we have a control which contains child controls
								// then resume its layout as well.
								Control ctrl = (Control)obj;
								if( ctrl.Controls.Count > 0 ) 
								{
									// Resumed in reverse order of suspension; layout runs for each
									// control once its resources are applied.
									ctrl.ResumeLayout(false);
									ctrl.PerformLayout();
								}
							}
						}
					}
				} 
				finally 
				{
					// Resume the component's layout
					if( c is Control )
						((Control)c).ResumeLayout(false);
				}
			}
			catch
			{
			}
		} 
    }
}
