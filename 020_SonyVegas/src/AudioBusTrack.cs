using System;
namespace Sony.Vegas
{
	/// <summary>Represents an audio bus <see cref="Track"/></summary>
	public class AudioBusTrack : BusTrack
	{
		/// <summary>
		/// <para>The render order for MonoRenderOrder.</para>
		/// </summary>
		protected const int RENDER_MIX_MONO = 1;

		/// <summary>
		/// <para>The render order for StereoRenderOrder.</para>
		/// </summary>
		protected const int RENDER_MIX_STEREO = 2;

		/// <summary>
		/// <para>The render order for SurroundRenderOrder</para>
		/// </summary>
		protected const int RENDER_MIX_5DOT1 = 6;

        internal AudioBusTrack(Project project, int id)
            : base(project, id)
        { }
            
		/// <summary>
		/// <para>Initializes a new sub audio bus. The bus must still be added to a <see cref="Project"/> in order to maintain any settings. </para>
		/// </summary>
		/// <param name="project"><para>The project this bus belongs to.</para></param>
		public AudioBusTrack(Sony.Vegas.Project project)
            : base(project)
        { }
			
		/// <summary>
		/// <para>Initializes a new sub audio bus. The bus must still be added to a <see cref="Project"/> in order to maintain any settings. </para>
		/// </summary>
		public AudioBusTrack()
            : this(Sony.Vegas.Project.ActiveProject)
        { }
		
		/// <summary>
		/// <para>Determines whether two AudioBusTrack instances are equal.</para>
		/// </summary>
		/// <param name="obj"><para>An AudioBusTrack to compare with the specified object.</para></param>
		/// <returns><para>true if the specified <see cref="AudioBusTrack"/> instances are equal; otherwise, false.</para></returns>
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}
			
		/// <summary>
		/// <para>Determines whether the first AudioBusTrack is equal to the second AudioBusTrack.</para>
		/// </summary>
		/// <param name="a"><para>A <see cref="AudioBusTrack"/> instances</para></param>
		/// <param name="b"><para>A <see cref="AudioBusTrack"/> instances</para></param>
		/// <returns><para>true if the specified <see cref="AudioBusTrack"/> instances are equal; otherwise, false.</para></returns>
		public static bool operator ==(Sony.Vegas.AudioBusTrack a, Sony.Vegas.AudioBusTrack b)
		{
			// Same reference, including both null, counts as equal. Exactly one null is unequal.
			// Otherwise MembersEqual decides, not reference identity.
			if (Object.ReferenceEquals(a, b))
			{
				return true;
			}
			if (Object.ReferenceEquals(a, null))
			{
				return false;
			}
			if (Object.ReferenceEquals(b, null))
			{
				return false;
			}
			return a.MembersEqual(b);
		}
			
		/// <summary>
		/// <para>Determines whether the first <see cref="AudioBusTrack"/> is not equal to the second <see cref="AudioBusTrack"/>.</para>
		/// </summary>
		/// <param name="a"><para>A <see cref="AudioBusTrack"/> instances</para></param>
		/// <param name="b"><para>A <see cref="AudioBusTrack"/> instances</para></param>
		/// <returns><para>true if the specified <see cref="AudioBusTrack"/> instances are not equal; otherwise, false.</para></returns>
		public static bool operator !=(Sony.Vegas.AudioBusTrack a, Sony.Vegas.AudioBusTrack b)
		{
			// Mirrors operator == so that a != b is always the negation of a == b.
			if (Object.ReferenceEquals(a, b))
			{
				return false;
			}
			if (Object.ReferenceEquals(a, null))
			{
				return true;
			}
			if (Object.ReferenceEquals(b, null))
			{
				return true;
			}
			return !a.MembersEqual(b);
		}
			
		/// <summary>
		/// <para>Serves as a hash function for a particular type.</para>
		/// </summary>
		/// <returns><para>A hash code for the current <see cref="AudioBusTrack"/>.</para></returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
			
		/// <summary>
		/// <para>Always Audio</para> 
		/// </summary>
		public override Sony.Vegas.MediaType MediaType
		{
			get
			{
				return Sony.Vegas.MediaType.Audio;
			}
		}
		
		/// <summary>
		/// <para>Is this an audio track?</para>
		/// </summary>
		/// <returns>true</returns>
		public override bool IsAudio()
		{
			return true;
		}
			
		/// <summary>
		/// <para>Is this a video track?</para>
		/// </summary>
		/// <returns>false</returns>
		public override bool IsVideo()
		{
			return false;
		}
			
		/// <summary>
		/// <para>Is this the master bus?</para>
		/// </summary>
		/// <returns><para>True if this is the master bus</para></returns>
		public override bool IsMaster()
		{
			// Track id 0 is always the master.
			return 0 == myBusID;
		}
		
		/// <summary>
		/// <para>The 1-based index of the master or sub bus this track refers to in the <see cref="Project.Tracks"/> collection.</para>
		/// </summary>
		public override int Index
		{
			get
			{
				// The master answers 1 without a validity check. A sub bus answers -1 when IsValid
				// fails, so callers must test for -1 before using the value as an index.
				if (IsMaster()) 
				{
					return 1; // Master is always the first track
				} 
				int rval = -1;
				
				if (IsValid()) 
				{
					myCOM.GetBusTrackIndex(myBusID, out rval);
				}
				return rval;
			}
		}
        
		/// <summary>
		/// <para>The bus name.</para>
		/// </summary>
		public override string Name
		{
			get
			{
				// Each accessor validates first; the bus id only reaches the COM object after that
				// check.
				Validate();
				string NAME = null;
				myCOM.GetName(myBusID, out NAME);
				return NAME;
			}
		}

		/// <summary>
		/// <para>The comments, notes, or description of this bus. Set to empty string to clear.</para>
		/// </summary>
		public override string Description
		{
			get
			{
				Validate();
				string description = null;
				myCOM.GetDescription(myBusID, out description);
				return description;
			}
			set
			{
				Validate();
				myCOM.SetDescription(myBusID, value);
			}
		}

		/// <summary>
		/// <para>Sets the solo state of the the <see cref="AudioBusTrack"/>.</para>
		/// </summary>
		public bool Solo
		{
			get
			{
				Validate();
				bool OnOff = false;
				myCOM.GetSolo(myBusID, out OnOff);
				return OnOff;
			}
			set
			{
				Validate();
				myCOM.SetSolo(myBusID, value);
			}
		}

		/// <summary>
		/// <para>Sets or returns whether the AudioBusTrack is muted.</para>
		/// </summary>
		public bool Mute
		{
			get
			{
				Validate();
				bool OnOff = false;
				myCOM.GetMute(myBusID, out OnOff);
				return OnOff;
			}
			set
			{
				Validate();
				myCOM.SetMute(myBusID, value);
			}
		}
		
		/// <summary>
		/// <para>Set or return the way your audio is handling panning. Use this to render in 5.1 or Dolby Stereo.</para>
		/// </summary>
		public PanType PanType
		{
			get
			{
				Validate();
				int index = 666;
				myCOM.GetPanType(myBusID, out index);
				return (PanType)index;
			}
			set
			{
				Validate();
				myCOM.SetPanType(myBusID, (int)value);
			}
		}

		/// <summary>
		/// <para>Render <see cref="Track"/> to this mix when rendering.</para>
		/// </summary>
		/// <param name="mix"><para>Mono, Stereo, or 5.1</para></param>
		/// <returns><para>True if the track should render to this mix.</para></returns>
		protected virtual bool GetRenderEnabled(int mix)
		{
			Validate();
			// Only the master bus supports the 5.1 mix; asking a sub bus throws
			// NotSupportedException. Validate runs before this check, so an invalid bus fails
			// there first.
			if (RENDER_MIX_5DOT1 == mix && !IsMaster())
			{
				throw new System.NotSupportedException();
			}
			bool OnOff;
			myCOM.GetRenderEnabled(myBusID, mix, out OnOff);
			return OnOff;
		}

		/// <summary>
		/// <para>Render <see cref="Track"/> to this mix when rendering.</para>
		/// </summary>
		/// <param name="mix"><para>Mono, Stereo, or 5.1</para></param>
		/// <param name="value"><para>True if the track should render to this mix.</para></param>
		protected virtual void SetRenderEnabled(int mix, bool value)
		{
			Validate();
			// Same 5.1 rule as GetRenderEnabled: sub buses throw.
			if (RENDER_MIX_5DOT1 == mix && !IsMaster())
			{
				throw new System.NotSupportedException();
			}
			myCOM.SetRenderEnabled(myBusID, mix, value);
		}

		/// <summary>
		/// <para>Change the order the track should render in this mix when rendering</para>
		/// </summary>
		/// <param name="mix"><para>Mono, Stereo, or 5.1</para></param>
		/// <returns><para>Lowest number renders first.</para></returns>
		protected virtual int GetRenderOrder(int mix)
		{
			Validate();
			// Same 5.1 rule as GetRenderEnabled: sub buses throw.
			if (RENDER_MIX_5DOT1 == mix && !IsMaster()) 
			{
				throw new System.NotSupportedException();
			}
			int ordr;
			myCOM.GetRenderOrder(myBusID, mix, out ordr);
			return ordr;
		}
					
		/// <summary>
		/// <para>Change the order the track should render in this mix when rendering.</para>
		/// </summary>
		/// <param name="mix"><para>Mono, Stereo, or 5.1</para></param>
		/// <param name="value"><para>Lowest number renders first.</para></param>
		protected virtual void SetRenderOrder(int mix, int value)
		{
			Validate();
			// Same 5.1 rule as GetRenderEnabled: sub buses throw.
			if (RENDER_MIX_5DOT1 == mix && !IsMaster())
			{
				throw new System.NotSupportedException();
			}  
			myCOM.SetRenderOrder(myBusID, mix, value);
		}

		/// <summary>
		/// <para>Render <see cref="AudioBusTrack"/> as a Mono track.</para>
		/// </summary>
		public bool MonoRenderEnabled
		{
			get
			{
				// The mix codes 1, 2 and 6 are passed unchanged to the COM object as its mix
				// argument.
				return GetRenderEnabled(RENDER_MIX_MONO);
			}
			set
			{
				SetRenderEnabled(RENDER_MIX_MONO, value);
			}
		}

		/// <summary>
		/// <para>Render <see cref="AudioBusTrack"/> as a Stereo track.</para>
		/// </summary>
		public bool StereoRenderEnabled
		{
			get
			{
				return GetRenderEnabled(RENDER_MIX_STEREO);
			}
			set
			{
				SetRenderEnabled(RENDER_MIX_STEREO, value);
			}
		}

		/// <summary>
		///<para>Render <see cref="AudioBusTrack"/> as a Surround track.</para>
		/// </summary>
		public bool SurroundRenderEnabled
		{
			get
			{
				// Throws NotSupportedException on any bus but the master.
				return GetRenderEnabled(RENDER_MIX_5DOT1);
			}
			set
			{
				SetRenderEnabled(RENDER_MIX_5DOT1, value);
			}
		}
		
		/// <summary>
		/// <para>Render order of Mono mix.</para>
		/// </summary>
		/// <remarks> Lowest number is rendered first.</remarks>
		public int MonoRenderOrder
		{
			get
			{
				return GetRenderOrder(RENDER_MIX_MONO);
			}
			set
			{
				SetRenderOrder(RENDER_MIX_MONO, value);
			}
		}

		/// <summary>
		/// <para>Render order of Stereo mix.</para>
		/// </summary>
		/// <remarks> Lowest number is rendered first.</remarks>
		public int StereoRenderOrder
		{
			get
			{
				return GetRenderOrder(RENDER_MIX_STEREO);
			}
			set
			{
				SetRenderOrder(RENDER_MIX_STEREO, value);
			}
		}

		/// <summary>
		/// <para>Render order of Surround mix.</para>
		/// </summary>
		/// <remarks> Lowest number is rendered first.</remarks>
		public int SurroundRenderOrder
		{
			get
			{
				// Only the master has a surround render order; sub buses throw
				// NotSupportedException.
				return GetRenderOrder(RENDER_MIX_5DOT1);
			}
			set
			{
				SetRenderOrder(RENDER_MIX_5DOT1, value);
			}
		}
				
		internal override int AddSelf()
		{
			// A bus that is already valid has been added before, and adding it twice is refused.
			if (IsValid()) 
			{
				throw new System.ApplicationException(Vegas.LRZ("errBusTrackAdded"));
			} 
				
			int nindex = -1;
			// AddBusTrack fills myBusID directly, and any nonzero result code is treated as
			// failure. BusType and AddFXClassID are virtual: a plain sub bus sends SubBus with
			// Guid.Empty, while the FX subclass sends FXBus with its plugin class id.
			int hr = myProject.GetCOM().AddBusTrack(BusType, AddFXClassID, out myBusID, out nindex);
			if (0 != hr) 
			{
				throw new System.ApplicationException(Vegas.LRZ("errFailAddBusTrack"));
			}
			// The position of the new bus, as reported by AddBusTrack.
			return nindex;
		}

		/// <summary>
		/// <para>SubBus for Audio</para>
		/// </summary>
		protected virtual Sony.Vegas.BusType BusType
		{
			get
			{
				return Sony.Vegas.BusType.SubBus;
			}
		}
				
		/// <summary>
		/// <para>Guid.Empty for Audio.</para>
		/// </summary>
		protected virtual Guid AddFXClassID
		{
			get
			{
				return System.Guid.Empty;
			}
		}

		internal override bool RemoveSelf()
		{
			// Removing a bus that is not valid does nothing and returns false.
			if (!IsValid()) 
			{
				return false;
			}
				
			// Id 0 is the master, which cannot be removed. The call reports false instead of
			// throwing.
			if (myBusID == 0) 
			{
				return false;// You can't remove the master
			}
				
			myProject.GetCOM().RemoveBusTrack(myBusID);
			// Clearing the id stops this object from referring to the removed bus.
			myBusID = -1;
			return true;
		}
			
		/// <summary>
		/// <para>Determines whether the given <see cref="EnvelopeType"/> can be added to this bus track.</para>
		/// </summary>
		/// <param name="type"><para>The type of envelope in question.</para></param>
		/// <returns><para>True when the corresponding envelope can be added to this bus track.</para></returns>
		public override bool CanAddEnvelope(EnvelopeType type)
		{
			// The default envelope type is accepted on every bus, the master included.
			if (default(EnvelopeType) == type)
			{
				return true;
			}
				
			// Sub buses accept a pan envelope. For the master, the decision falls to the base
			// class.
			if (EnvelopeType.Pan == type && !IsMaster())
			{
				return true;
			}
				
			return base.CanAddEnvelope(type);
		}

	}
}
