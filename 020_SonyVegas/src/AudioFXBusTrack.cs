using System;
namespace Sony.Vegas
{
	/// <summary>Represents an bus track that processes with an FX</summary>
	public class AudioFXBusTrack : AudioBusTrack
	{
		/// <summary>
		/// <para>PlugIn for FX to be loaded onto this Bus Track.</para>
		/// </summary>
		protected PlugInNode addPlugInNode;
			
        internal AudioFXBusTrack(Project project, int id)
            : base(project, id)
        { }

		/// <summary>
		/// <para>Create a new AudioFXBus track with a given FX Plugin</para>
		/// </summary>
		/// <param name="project"><para>The project this bus will be a part of.</para></param>
		/// <param name="plugin"><para>The PlugIn for the bus.</para></param>
		public AudioFXBusTrack(Project project, PlugInNode plugin)
            : base(project)
        {
			// A null plugin throws NullReferenceException here, not ArgumentException. A non-audio
			// plugin throws ArgumentException without a message.
			if (!plugin.IsAudio)
			{
				throw new System.ArgumentException();
			}
			
			// Only the plugin constructors set this field. The internal (project, id) constructor
			// leaves it null, so AddFXClassID throws NullReferenceException on such an instance.
			addPlugInNode = plugin;
		}

		/// <summary>
		/// <para>Create a new AudioFXBus track with a given FX Plugin in the active project.</para>
		/// </summary>
		/// <param name="plugin"><para>The PlugIn for the bus.</para></param>
		public AudioFXBusTrack(PlugInNode plugin)
            : this(Sony.Vegas.Project.ActiveProject, plugin)
        { }
				
		
		/// <summary>
		/// <para>FXBus for Audio FX Tracks</para>
		/// </summary>
		protected override BusType BusType
		{
			get
			{
				return Sony.Vegas.BusType.FXBus;
			}
		}			
		
		/// <summary>
		/// <para>ID of FX Plugin to be added to this Bus. Set in construcotr.</para>
		/// </summary>
		protected override Guid AddFXClassID
		{
			get
			{
				// Read by AddSelf in the base class when the bus is added to a project.
				return addPlugInNode.ClassID;
			}
		}
		
		/// <summary>
		/// <para>Bus tracks with effects never render their bus, so this is not a valid property.</para>
		/// </summary>
		/// <param name="mix">Mono, Stereo, or 5.1</param>
		protected override bool GetRenderEnabled(int mix)
		{
			// FX buses reject render settings outright, before any validation. The three
			// render-enabled properties and the render-order getters therefore always throw
			// NotSupportedException here.
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// <para>Bus tracks with effects never render their bus, so this is not a valid property.</para>
		/// </summary>
		/// <param name="mix">Mono, Stereo, or 5.1</param>
		/// <param name="value">value to be set</param>
		protected override void SetRenderEnabled(int mix, bool value)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// <para>Bus tracks with effects never render their bus, so this is not a valid property.</para>
		/// </summary>
		/// <param name="mix"><para>Mono, Stereo, or 5.1</para></param>
		protected override int GetRenderOrder(int mix)
		{
			throw new System.NotSupportedException();
		}
				
		/// <summary>
		/// <para>Bus tracks with effects never render their bus, so this is not a valid property.</para>
		/// </summary>
		/// <param name="mix"><para>Mono, Stereo, or 5.1</para></param>
		/// <param name="value"><para>value to be set</para></param>
		protected virtual void SetRenderOrder(int mix, bool value)
		{
			throw new System.NotSupportedException();
		}
							
		/// <summary>
		/// <para>Effects on this track</para>
		/// </summary>
		public override Effects Effects
		{
			get
                {
				this.Validate();
				// Created on first access and cached, so later reads return the same instance.
				if (this.myEffects == null)
					this.myEffects = new Effects(this, 1);
				return this.myEffects;
			}
		}
	}
}
