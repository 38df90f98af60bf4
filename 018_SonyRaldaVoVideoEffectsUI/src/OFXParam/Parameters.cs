/*
 * Describes the parameters of an effect as descriptor objects, each created and registered by one
 * ParamSetDescriptor. Every define call builds a typed descriptor, stamps its name, type and
 * owner, and adds it both to the ordered Params list and to a name lookup, so position and name
 * both lead to the same object. Descriptors report Enabled, IsSecret and value changes back
 * through their Owner, which fans them out to ParamChanged subscribers. A descriptor must be
 * created through its set before it can raise changes, since only that path assigns Owner.
 */
using System;
using System.Collections.Generic;

namespace Sony.RaldaVo.VideoEffectsUI.OFXParam 
{

	public class ParamSetDescriptor
	{
		/// <summary>
		/// The kind of change passed to ParamChanged subscribers, so one handler can tell an enable
		/// toggle, a visibility toggle and a value update apart.
		/// </summary>
		public enum ParamChangedTypeEnum {
			Enabled = 0,
			IsSecret = 1,
			Value = 2
		}
		
		/// <summary>
		/// Signature for ParamChanged handlers: the descriptor that changed and which aspect of it
		/// changed.
		/// </summary>
		public delegate void ParamChangedDelegate(ParamDescriptor param, ParamChangedTypeEnum type);

		/// <summary>
		/// Public and ordered by definition; ParamDescriptor.Order is the index in this list, so
		/// inserting, removing or reordering entries here changes every later descriptor's Order.
		/// </summary>
		public List<ParamDescriptor> Params = new List<ParamDescriptor>();	  //< parameters by index

		/// <summary>
		/// Keyed by the name given to the define call; kept alongside Params by SetupParam only.
		/// </summary>
		Dictionary<string, ParamDescriptor> ParamsByName = new Dictionary<string, ParamDescriptor>();	//< parameters by name
		
		/// <summary>
		/// Returns null for an unknown name instead of throwing; a null name makes the dictionary
		/// lookup throw ArgumentNullException.
		/// </summary>
		public ParamDescriptor getParamDescriptor(string name)
		{
			if (!ParamsByName.ContainsKey(name))
			{
				return null;
			}
			return ParamsByName[name];
		}
		
		/// <summary>
		/// Shared registration for every define method. The list append runs before the dictionary
		/// insert, and Dictionary.Add throws ArgumentException for a name already defined, so names
		/// must be unique within one set.
		/// </summary>
		void SetupParam(ParamDescriptor param, string name, ParamTypeEnum type)
		{
			param.Name = name;
			param.Type = type;
			param.Owner = this;
			
			Params.Add(param);
			ParamsByName.Add(name, param);
		}
		
		/// <summary>
		/// Each define method follows the same pattern: construct the typed descriptor with its own
		/// constructor defaults, register it under the name with the matching ParamTypeEnum, and
		/// return it so the caller can fill in ranges, labels and defaults.
		/// </summary>
		public IntParamDescriptor defineIntParam(string name)
		{
			IntParamDescriptor param = new IntParamDescriptor();
			SetupParam(param, name, ParamTypeEnum.Int);
			return param;
		}
		
		public Int2DParamDescriptor defineInt2DParam(string name)
		{
			Int2DParamDescriptor param = new Int2DParamDescriptor();
			SetupParam(param, name, ParamTypeEnum.Int2D);
			return param;
		}
		
		public Int3DParamDescriptor defineInt3DParam(string name)
		{
			Int3DParamDescriptor param = new Int3DParamDescriptor();
			SetupParam(param, name, ParamTypeEnum.Int3D);
			return param;
		}

		public DoubleParamDescriptor defineDoubleParam(string name)
		{
			DoubleParamDescriptor param = new DoubleParamDescriptor();
			SetupParam(param, name, ParamTypeEnum.Double);
			return param;
		}
		
		public Double2DParamDescriptor defineDouble2DParam(string name)
		{
			Double2DParamDescriptor param = new Double2DParamDescriptor();
			SetupParam(param, name, ParamTypeEnum.Double2D);
			return param;
		}
		
		public Double3DParamDescriptor defineDouble3DParam(string name)
		{
			Double3DParamDescriptor param = new Double3DParamDescriptor();
			SetupParam(param, name, ParamTypeEnum.Double3D);
			return param;
		}
		
		public RGBAParamDescriptor defineRGBAParam(string name)
		{
			RGBAParamDescriptor param = new RGBAParamDescriptor();
			SetupParam(param, name, ParamTypeEnum.RGBA);
			return param;
		}
		
		public RGBParamDescriptor defineRGBParam(string name)
		{
			RGBParamDescriptor param = new RGBParamDescriptor();
			SetupParam(param, name, ParamTypeEnum.RGB);
			return param;
		}
		
		public BooleanParamDescriptor defineBooleanParam(string name)
		{
			BooleanParamDescriptor param = new BooleanParamDescriptor();
			SetupParam(param, name, ParamTypeEnum.Boolean);
			return param;
		}
		
		public ChoiceParamDescriptor defineChoiceParam(string name)
		{
			ChoiceParamDescriptor param = new ChoiceParamDescriptor();
			SetupParam(param, name, ParamTypeEnum.Choice);
			return param;
		}
		
		public StringParamDescriptor defineStringParam(string name)
		{
			StringParamDescriptor param = new StringParamDescriptor();
			SetupParam(param, name, ParamTypeEnum.String);
			return param;
		}
		
		public ImageParamDescriptor defineImageParam(string name)
		{
			ImageParamDescriptor param = new ImageParamDescriptor();
			SetupParam(param, name, ParamTypeEnum.Image);
			return param;
		}
				
		public GroupParamDescriptor defineGroupParam(string name)
		{
			GroupParamDescriptor param = new GroupParamDescriptor();
			SetupParam(param, name, ParamTypeEnum.Group);
			return param;
		}
		
		public PageParamDescriptor definePageParam(string name)
		{
			PageParamDescriptor param = new PageParamDescriptor();
			SetupParam(param, name, ParamTypeEnum.Page);
			return param;
		}
		
		public PushButtonParamDescriptor definePushButtonParam(string name)
		{
			PushButtonParamDescriptor param = new PushButtonParamDescriptor();
			SetupParam(param, name, ParamTypeEnum.PushButton);
			return param;
		}

		/// <summary>
		/// Backing delegate for ParamChanged; null while there are no subscribers.
		/// </summary>
		private ParamSetDescriptor.ParamChangedDelegate cd = null;

		public event ParamChangedDelegate ParamChanged
		{
			// Lock-free add: combine with the delegate read a moment ago, then swap it in only if
			// cd still holds that same delegate; if another thread changed cd in between,
			// CompareExchange returns the newer value and the loop retries with it, so no
			// subscription is lost.
			add
			{
				ParamChangedDelegate oldcd, tmpcd;
				do
				{
					oldcd = cd;
					ParamChangedDelegate newcd = (ParamChangedDelegate)System.Delegate.Combine(oldcd, value);
					tmpcd = System.Threading.Interlocked.CompareExchange<ParamChangedDelegate>(ref cd, newcd, oldcd);
				}
				while (tmpcd != oldcd);
			}
			// Same retry loop as add; removing a handler that was never added leaves the combined
			// delegate as it was.
			remove
			{
				ParamChangedDelegate oldcd, tmpcd;
				do
				{
					oldcd = cd;
					ParamChangedDelegate newcd = (ParamChangedDelegate)System.Delegate.Remove(oldcd, value);
					tmpcd = System.Threading.Interlocked.CompareExchange<ParamChangedDelegate>(ref cd, newcd, oldcd);
				}
				while (tmpcd != oldcd);
			}
		}

		/// <summary>
		/// Calls every subscriber with the descriptor and change kind; does nothing when there are
		/// none.
		/// </summary>
		public void TriggerParamChanged(ParamDescriptor param, ParamChangedTypeEnum type)
		{
			if (cd != null)
				cd(param, type);
		}
	};

	public class ParamDescriptor
	{		
		/// <summary>
		/// Starts false, so a freshly defined parameter is not secret and setting IsSecret to false
		/// raises no event.
		/// </summary>
		private bool m_IsSecret = false;
		
		public string Name { get; set; }
		public ParamTypeEnum Type { get; set; }
		public PropertySet PropertySet { get; set; }
		public string Label { get; set; }
		public string ShortLabel { get; set; }
		public string LongLabel { get; set; }
		public string Hint { get; set; }
		public string ScriptName { get; set; }
		public GroupParamDescriptor Parent { get; set; }
		/// <summary>
		/// Set by ParamSetDescriptor.SetupParam; Order and TriggerParamChanged dereference it, so
		/// both throw NullReferenceException on a descriptor built outside a set.
		/// </summary>
		public ParamSetDescriptor Owner { get; set; }	//parent context for querying order etc.
		public bool IsAnimated { get; set; }
		public bool ParameterExpanded { get; set; }
		public bool MetadataDirty { get; set; }
		public bool LabelDirty { get; set; }
		
		/// <summary>
		/// Position in the owner's Params list, found by a linear search each time; returns -1 if
		/// the descriptor has been removed from that list.
		/// </summary>
		public int Order
		{
			get { return Owner.Params.IndexOf(this); }
		}
		
		public bool IsSecret
		{
			get
			{
				return m_IsSecret;
			}
			// Raises an IsSecret change only when the value actually flips, so repeated
			// assignments of the same value stay silent.
			set
			{
				if (m_IsSecret != value)
				{
					m_IsSecret = value;
					TriggerParamChanged(ParamSetDescriptor.ParamChangedTypeEnum.IsSecret);
				}
			}
		}

		bool m_Enabled = true;
		/// <summary>
		/// Defaults to true; like IsSecret, it raises an Enabled change only when the value flips.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return m_Enabled;
			}
			set
			{
				if (m_Enabled != value)
				{
					m_Enabled = value;
					TriggerParamChanged(ParamSetDescriptor.ParamChangedTypeEnum.Enabled);
				}
			}
		}

		/// <summary>
		/// Returns false and leaves everything untouched when all three labels already match;
		/// otherwise assigns all three and returns true. It raises no ParamChanged event, so the
		/// caller must act on the result itself.
		/// </summary>
		public bool setLabels(string label, string shortLabel, string longLabel)
		{
			if (label == Label && shortLabel == ShortLabel && longLabel == LongLabel)
				return false;

			Label = label;
			ShortLabel = shortLabel;
			LongLabel = longLabel;
			
			return true;
		}

		public void TriggerParamChanged(ParamSetDescriptor.ParamChangedTypeEnum type)
		{
			Owner.TriggerParamChanged(this, type);
		}
		
		/// <summary>
		/// Walks up the Parent chain recursively, so it is true for any enclosing group, not only
		/// the direct parent. For example, with A inside group G1 inside group G2,
		/// A.IsPartOfGroup(G2) checks G1, then recurses to G1 and matches. The chain must end at a
		/// null Parent for the walk to stop.
		/// </summary>
		public bool IsPartOfGroup(GroupParamDescriptor group)
		{
			if (this.Parent == null)
				return false;
			if (this.Parent == group)
				return true;
			return this.Parent.IsPartOfGroup(group);
		}
	};

	public class DummyParamDescriptor : ParamDescriptor
	{
	};  //added to provide interface

	public class GroupParamDescriptor : ParamDescriptor
	{
		/// <summary>
		/// Public field left at false until set.
		/// </summary>
		public bool Expanded;
	};

	public class PageParamDescriptor : ParamDescriptor
	{
		/// <summary>
		/// Holds the page's members in insertion order; AddChild does not set the child's Parent,
		/// which refers only to groups.
		/// </summary>
		public List<ParamDescriptor> Children = new List<ParamDescriptor>();
		
		public void AddChild(ParamDescriptor child)
		{
			Children.Add(child);
		}
	};

	public class PushButtonParamDescriptor : ParamDescriptor
	{
	};  //added to provide interface

	public class ValueParamDescriptor : ParamDescriptor
	{	  //base class to continue to constrain description of type 'a in the adobe docs
			//for adobe ofx programmers guide, section 14.19

		public bool Animates { get; set; }
		public bool IsPersistant { get; set; }
		public bool EvaluateOnChange { get; set; }
		public bool CanUndo { get; set; }
		
		/// <summary>
		/// Animation is on by default; EvaluateOnChange, IsPersistant and CanUndo keep the bool
		/// default of false.
		/// </summary>
		public ValueParamDescriptor()
		{
			this.Animates = true;
		}

		/// <summary>
		/// Value notifications are opt-in: with EvaluateOnChange left at its default of false, this
		/// call raises nothing.
		/// </summary>
		public void TriggerValueChange()
		{
			if (EvaluateOnChange)
				TriggerParamChanged(ParamSetDescriptor.ParamChangedTypeEnum.Value);
		}
	 };

	/// <summary>
	/// BASE CLASS
	/// 
	/// A&lt;double&gt; and A&lt;double&gt;2D share a lot of behavior
	/// this class exists to avoid duplication between those classes
	/// </summary>
	public class BaseDoubleParamDescriptor : ValueParamDescriptor
	{
		/// <summary>
		/// Increment and Digits stay 0 here; each double descriptor constructor sets them to 0.1
		/// and 2.
		/// </summary>
		public DoubleTypeEnum DoubleType { get; set; }
		public double Increment { get; set; }
		public int Digits { get; set; }
	};

	public class DoubleParamDescriptor : BaseDoubleParamDescriptor
	{
		public bool ShowTimeMarker { get; set; }
		public double Default { get; set; }
		public double RangeMin { get; set; }
		public double RangeMax { get; set; }
		public double DisplayRangeMin { get; set; }
		public double DisplayRangeMax { get; set; }
		
		/// <summary>
		/// Defaults give a unit range: value and display range both 0 to 1, default 0, stepping by
		/// 0.1 shown to 2 digits.
		/// </summary>
		public DoubleParamDescriptor()
		{
			RangeMin = 0.0;
			RangeMax = 1.0;
			DisplayRangeMin = 0.0;
			DisplayRangeMax = 1.0;
			Default = 0.0;
			Increment = 0.1;
			Digits = 2;
		}
		
		/// <summary>
		/// Stores the bounds as given; nothing checks that min is below max or that Default lies
		/// inside them.
		/// </summary>
		public void setRange(double min, double max)
		{
			RangeMin = min;
			RangeMax = max;
		}
		
		public void setDisplayRange(double min, double max)
		{
			DisplayRangeMin = min;
			DisplayRangeMax = max;
		}
	};

	public class Double2DParamDescriptor : BaseDoubleParamDescriptor
	{
		public string DimensionLabelX { get; set; }
		public string DimensionLabelY { get; set; }

		public double DefaultX { get; set; }
		public double DefaultY { get; set; }

		public double RangeMinX { get; set; }
		public double RangeMaxX { get; set; }
		public double DisplayRangeMinX { get; set; }
		public double DisplayRangeMaxX { get; set; }
		public double RangeMinY { get; set; }
		public double RangeMaxY { get; set; }
		public double DisplayRangeMinY { get; set; }
		public double DisplayRangeMaxY { get; set; }

		/// <summary>
		/// Set to 0.75 by the constructor; the only 2D double setting with a non-zero default.
		/// </summary>
		public double ColorWheelLevel { get; set; }

		public Double2DParamDescriptor()
		{
			RangeMinX = 0.0;
			RangeMaxX = 1.0;
			RangeMinY = 0.0;
			RangeMaxY = 1.0;
			DisplayRangeMinX = 0.0;
			DisplayRangeMaxX = 1.0;
			DisplayRangeMinY = 0.0;
			DisplayRangeMaxY = 1.0;
			DefaultX = 0.0;
			DefaultY = 0.0;
			Increment = 0.1;
			Digits = 2;
			ColorWheelLevel = 0.75;
		}

		public void setDimensionLabels(string labelX, string labelY)
		{
			DimensionLabelX = labelX;
			DimensionLabelY = labelY;
		}

		public void setDefaults(double defaultX, double defaultY)
		{
			DefaultX = defaultX;
			DefaultY = defaultY;
		}

		/// <summary>
		/// Argument order is both minimums first, then both maximums: setRange(-1, -2, 1, 2) gives
		/// X in -1..1 and Y in -2..2.
		/// </summary>
		public void setRange(double minX, double minY, double maxX, double maxY)
		{
			RangeMinX = minX;
			RangeMaxX = maxX;
			RangeMinY = minY;
			RangeMaxY = maxY;
		}

		/// <summary>
		/// Uses the same min-min-max-max order as setRange.
		/// </summary>
		public void setDisplayRange(double minX, double minY, double maxX, double maxY)
		{
			DisplayRangeMinX = minX;
			DisplayRangeMaxX = maxX;
			DisplayRangeMinY = minY;
			DisplayRangeMaxY = maxY;
		}
	};

	public class Double3DParamDescriptor : BaseDoubleParamDescriptor
	{
		public string DimensionLabelX { get; set; }
		public string DimensionLabelY { get; set; }
		public string DimensionLabelZ { get; set; }

		public double DefaultX { get; set; }
		public double DefaultY { get; set; }
		public double DefaultZ { get; set; }

		public double RangeMinX { get; set; }
		public double RangeMaxX { get; set; }
		public double DisplayRangeMinX { get; set; }
		public double DisplayRangeMaxX { get; set; }
		public double RangeMinY { get; set; }
		public double RangeMaxY { get; set; }
		public double DisplayRangeMinY { get; set; }
		public double DisplayRangeMaxY { get; set; }
		public double RangeMinZ { get; set; }
		public double RangeMaxZ { get; set; }
		public double DisplayRangeMinZ { get; set; }
		public double DisplayRangeMaxZ { get; set; }
		
		public Double3DParamDescriptor()
		{
			RangeMinX = 0.0;
			RangeMaxX = 1.0;
			RangeMinY = 0.0;
			RangeMaxY = 1.0;
			RangeMinZ = 0.0;
			RangeMaxZ = 1.0;
			DisplayRangeMinX = 0.0;
			DisplayRangeMaxX = 1.0;
			DisplayRangeMinY = 0.0;
			DisplayRangeMaxY = 1.0;
			DisplayRangeMinZ = 0.0;
			DisplayRangeMaxZ = 1.0;
			DefaultX = 0.0;
			DefaultY = 0.0;
			DefaultZ = 0.0;
			Increment = 0.1;
			Digits = 2;
		}

		public void setDimensionLabels(string labelX, string labelY, string labelZ)
		{
			DimensionLabelX = labelX;
			DimensionLabelY = labelY;
			DimensionLabelZ = labelZ;
		}

		public void setDefaults(double defaultX, double defaultY, double defaultZ)
		{
			DefaultX = defaultX;
			DefaultY = defaultY;
			DefaultZ = defaultZ;
		}

		/// <summary>
		/// Takes the three minimums first, then the three maximums, in X, Y, Z order.
		/// </summary>
		public void setRange(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
		{
			RangeMinX = minX;
			RangeMaxX = maxX;
			RangeMinY = minY;
			RangeMaxY = maxY;
			RangeMinZ = minZ;
			RangeMaxZ = maxZ;
		}

		/// <summary>
		/// Same argument order as setRange above.
		/// </summary>
		public void setDisplayRange(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
		{
			DisplayRangeMinX = minX;
			DisplayRangeMaxX = maxX;
			DisplayRangeMinY = minY;
			DisplayRangeMaxY = maxY;
			DisplayRangeMinZ = minZ;
			DisplayRangeMaxZ = maxZ;
		}
	}

	public class BooleanParamDescriptor : ValueParamDescriptor
	{
		public bool Default { get; set; }
		
		/// <summary>
		/// Sets explicitly the value a bool would have anyway.
		/// </summary>
		public BooleanParamDescriptor()
		{
			Default = false;
		}
	}

	public class ChoiceParamDescriptor : ValueParamDescriptor
	{
		public List<string> Options = new List<string>();
		/// <summary>
		/// Left at 0 by construction; nothing here ties it to the number of Options.
		/// </summary>
		public int Default { get; set; }
		
		public void appendOption(string option)
		{
			Options.Add(option);
		}

		public int getNOptions()
		{
			return Options.Count;
		}

		/// <summary>
		/// Clears only the option list; Default keeps its value.
		/// </summary>
		public void resetOptions()
		{
			Options.Clear();
		}
	}

	public class IntParamDescriptor : ValueParamDescriptor
	{
		public int Default { get; set; }
		public int RangeMin { get; set; }
		public int RangeMax { get; set; }
		public int DisplayRangeMin { get; set; }
		public int DisplayRangeMax { get; set; }

		/// <summary>
		/// Integer parameters default to a 0 to 100 range for both value and display, with default
		/// 0.
		/// </summary>
		public IntParamDescriptor()
		{
			this.RangeMin = 0;
			this.RangeMax = 100;
			this.DisplayRangeMin = 0;
			this.DisplayRangeMax = 100;
			this.Default = 0;
		}

		public void setRange(int min, int max)
		{
			RangeMin = min;
			RangeMax = max;
		}
		
		public void setDisplayRange(int min, int max)
		{
			DisplayRangeMin = min;
			DisplayRangeMax = max;
		}
	}

	public class Int2DParamDescriptor : ValueParamDescriptor
	{
		public string DimensionLabelX { get; set; }
		public string DimensionLabelY { get; set; }
		
		public int DefaultX { get; set; }
		public int DefaultY { get; set; }

		public int RangeMinX { get; set; }
		public int RangeMaxX { get; set; }
		public int RangeMinY { get; set; }
		public int RangeMaxY { get; set; }
		public int DisplayRangeMinX { get; set; }
		public int DisplayRangeMaxX { get; set; }
		public int DisplayRangeMinY { get; set; }
		public int DisplayRangeMaxY { get; set; }
	
		public Int2DParamDescriptor()
		{
			this.RangeMinX = 0;
			this.RangeMaxX = 100;
			this.DisplayRangeMinX = 0;
			this.DisplayRangeMaxX = 100;
			this.DefaultX = 0;
			this.RangeMinY = 0;
			this.RangeMaxY = 100;
			this.DisplayRangeMinY = 0;
			this.DisplayRangeMaxY = 100;
			this.DefaultY = 0;
		}

		/// <summary>
		/// Like the 2D double version, minimums come first: (minX, minY, maxX, maxY).
		/// </summary>
		public void setRange(int minX, int minY, int maxX, int maxY)
		{
			RangeMinX = minX;
			RangeMaxX = maxX;
			RangeMinY = minY;
			RangeMaxY = maxY;
		}

		public void setDisplayRange(int minX, int minY, int maxX, int maxY)
		{
			DisplayRangeMinX = minX;
			DisplayRangeMaxX = maxX;
			DisplayRangeMinY = minY;
			DisplayRangeMaxY = maxY;
		}
	}

	public class Int3DParamDescriptor : ValueParamDescriptor
	{
		public string DimensionLabelX { get; set; }
		public string DimensionLabelY { get; set; }
		public string DimensionLabelZ { get; set; }

		public int DefaultX { get; set; }
		public int DefaultY { get; set; }
		public int DefaultZ { get; set; }

		public int RangeMinX { get; set; }
		public int RangeMaxX { get; set; }
		public int RangeMinY { get; set; }
		public int RangeMaxY { get; set; }
		public int RangeMinZ { get; set; }
		public int RangeMaxZ { get; set; }
		public int DisplayRangeMinX { get; set; }
		public int DisplayRangeMaxX { get; set; }
		public int DisplayRangeMinY { get; set; }
		public int DisplayRangeMaxY { get; set; }
		public int DisplayRangeMinZ { get; set; }
		public int DisplayRangeMaxZ { get; set; }
		
		/// <summary>
		/// Each of the three axes gets the same 0 to 100 ranges and default 0 as
		/// IntParamDescriptor.
		/// </summary>
		public Int3DParamDescriptor()
		{
			this.RangeMinX = 0;
			this.RangeMaxX = 100;
			this.DisplayRangeMinX = 0;
			this.DisplayRangeMaxX = 100;
			this.DefaultX = 0;
			this.RangeMinY = 0;
			this.RangeMaxY = 100;
			this.DisplayRangeMinY = 0;
			this.DisplayRangeMaxY = 100;
			this.DefaultY = 0;
			this.RangeMinZ = 0;
			this.RangeMaxZ = 100;
			this.DisplayRangeMinZ = 0;
			this.DisplayRangeMaxZ = 100;
			this.DefaultZ = 0;
		}
		
		/// <summary>
		/// Minimums for X, Y, Z come first, then the maximums in the same order.
		/// </summary>
		public void setRange(int minX, int minY, int minZ, int maxX, int maxY, int maxZ)
		{
			RangeMinX = minX;
			RangeMaxX = maxX;
			RangeMinY = minY;
			RangeMaxY = maxY;
			RangeMinZ = minZ;
			RangeMaxZ = maxZ;
		}

		public void setDisplayRange(int minX, int minY, int minZ, int maxX, int maxY, int maxZ)
		{
			DisplayRangeMinX = minX;
			DisplayRangeMaxX = maxX;
			DisplayRangeMinY = minY;
			DisplayRangeMaxY = maxY;
			DisplayRangeMinZ = minZ;
			DisplayRangeMaxZ = maxZ;
		}
	}

	public class RGBAParamDescriptor : ValueParamDescriptor
	{
		/// <summary>
		/// There is no constructor, so all four channels stay 0.0 until setDefault is called.
		/// </summary>
		public double DefaultR { get; set; }
		public double DefaultG { get; set; }
		public double DefaultB { get; set; }
		public double DefaultA { get; set; }
		
		public ColorSpace UIColorSpace { get; set; }
		
		/// <summary>
		/// Assigns all four channels at once in R, G, B, A order.
		/// </summary>
		public void setDefault(double R, double G, double B, double A)
		{
			DefaultR = R;
			DefaultG = G;
			DefaultB = B;
			DefaultA = A;
		}
	}

	public class RGBParamDescriptor : ValueParamDescriptor
	{
		/// <summary>
		/// As with RGBA, the channels stay 0.0 until setDefault runs.
		/// </summary>
		public double DefaultR { get; set; }
		public double DefaultG { get; set; }
		public double DefaultB { get; set; }
		
		public ColorSpace UIColorSpace { get; set; }

		public void setDefault(double R, double G, double B)
		{
			DefaultR = R;
			DefaultG = G;
			DefaultB = B;
		}
	}

	public class StringParamDescriptor : ValueParamDescriptor
	{
		/// <summary>
		/// No constructor, so Default is null until assigned.
		/// </summary>
		public string Default { get; set; }
		public StringTypeEnum StringType { get; set; }
		public bool FilePathExists { get; set; }
	}

	public class ImageParamDescriptor : ValueParamDescriptor
	{
		/// <summary>
		/// These three flags keep the bool default of false until set.
		/// </summary>
		public bool HideGrabFromPreview { get; set; }
		public bool HideGrabControls { get; set; }
		public bool EnableGrabFromTrimmer { get; set; }
	};
};
