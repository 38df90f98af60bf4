using System;
using System.Collections;
using System.ComponentModel;

namespace Sony.RaldaVo.Controls
{
	/// <summary>
	/// Describes one property shown by a PropertyBag.
	/// </summary>
	public class PropertySpec
	{
		private string m_name;
		private string m_typeName;
		private string m_category;
		private string m_converterTypeName;
		private Attribute[] m_attributes;
		private object m_tag;

		public PropertySpec(string name, Type type, string category)
		{
			m_name = name;
			m_typeName = type.AssemblyQualifiedName;
			m_category = category;
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public string TypeName
		{
			get { return m_typeName; }
			set { m_typeName = value; }
		}

		public string Category
		{
			get { return m_category; }
			set { m_category = value; }
		}

		public string ConverterTypeName
		{
			get { return m_converterTypeName; }
			set { m_converterTypeName = value; }
		}

		public Attribute[] Attributes
		{
			get { return m_attributes; }
			set { m_attributes = value; }
		}

		public object Tag
		{
			get { return m_tag; }
			set { m_tag = value; }
		}
	}

	public class PropertySpecEventArgs : EventArgs
	{
		private PropertySpec m_property;
		private object m_value;

		public PropertySpecEventArgs(PropertySpec property, object value)
		{
			m_property = property;
			m_value = value;
		}

		public PropertySpec Property
		{
			get { return m_property; }
		}

		public object Value
		{
			get { return m_value; }
			set { m_value = value; }
		}
	}

	/// <summary>
	/// An object whose properties are the PropertySpecs in Properties, for a PropertyGrid. Their
	/// values are asked for and handed back through the GetValue and SetValue events.
	/// </summary>
	public class PropertyBag : ICustomTypeDescriptor
	{
		private ArrayList m_properties = new ArrayList();

		public event PropertySpecEventHandler GetValue;
		public event PropertySpecEventHandler SetValue;

		public IList Properties
		{
			get { return m_properties; }
		}

		protected virtual void OnGetValue(PropertySpecEventArgs e)
		{
			if (GetValue != null)
			{
				GetValue(this, e);
			}
		}

		protected virtual void OnSetValue(PropertySpecEventArgs e)
		{
			if (SetValue != null)
			{
				SetValue(this, e);
			}
		}

		private class PropertySpecDescriptor : PropertyDescriptor
		{
			private PropertyBag m_bag;
			private PropertySpec m_spec;

			public PropertySpecDescriptor(PropertySpec spec, PropertyBag bag, Attribute[] attrs)
				: base(spec.Name, attrs)
			{
				m_bag = bag;
				m_spec = spec;
			}

			public override Type ComponentType
			{
				get { return m_spec.GetType(); }
			}

			public override bool IsReadOnly
			{
				get { return Attributes.Matches(ReadOnlyAttribute.Yes); }
			}

			public override Type PropertyType
			{
				get { return Type.GetType(m_spec.TypeName); }
			}

			public override bool CanResetValue(object component)
			{
				return false;
			}

			public override object GetValue(object component)
			{
				PropertySpecEventArgs e = new PropertySpecEventArgs(m_spec, null);
				m_bag.OnGetValue(e);
				return e.Value;
			}

			public override void ResetValue(object component)
			{
			}

			public override void SetValue(object component, object value)
			{
				PropertySpecEventArgs e = new PropertySpecEventArgs(m_spec, value);
				m_bag.OnSetValue(e);
			}

			public override bool ShouldSerializeValue(object component)
			{
				return false;
			}
		}

		#region ICustomTypeDescriptor
		AttributeCollection ICustomTypeDescriptor.GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, true);
		}

		string ICustomTypeDescriptor.GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

		string ICustomTypeDescriptor.GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		TypeConverter ICustomTypeDescriptor.GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
		{
			return null;
		}

		object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}

		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
		{
			return ((ICustomTypeDescriptor)this).GetProperties(new Attribute[0]);
		}

		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
		{
			ArrayList props = new ArrayList();
			foreach (PropertySpec spec in m_properties)
			{
				ArrayList attrs = new ArrayList();
				if (spec.Category != null)
				{
					attrs.Add(new CategoryAttribute(spec.Category));
				}
				if (spec.ConverterTypeName != null)
				{
					attrs.Add(new TypeConverterAttribute(spec.ConverterTypeName));
				}
				if (spec.Attributes != null)
				{
					attrs.AddRange(spec.Attributes);
				}
				props.Add(new PropertySpecDescriptor(spec, this, (Attribute[])attrs.ToArray(typeof(Attribute))));
			}
			return new PropertyDescriptorCollection((PropertyDescriptor[])props.ToArray(typeof(PropertyDescriptor)));
		}

		object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}
		#endregion
	}
}
