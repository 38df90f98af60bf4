using System;
using System.Runtime.InteropServices;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CorePrimitives;
using System.IO;

namespace Sony.RaldaVo.TextGen.OFXInterop
{
    /// <summary>
    /// The FilterFactory object is usually in charge of creating and initializing a new Filter Object (OFX Plugin), 
    /// It is also the target to query for Filter Plugin specific information
    /// </summary>
    [Guid("BB8E522F-3C56-4011-A056-8224F93E409D"), ComVisible(true)]
    public class FilterFactory3 : IFilterFactory, IFilterFactoryEx
    {
        [DllImport("CoreGraphics.Native.dll", EntryPoint = "PluginLoad")]
        private static extern void PluginLoad(IntPtr pCompileProgram);

		[DllImport("CoreGraphics.Native.dll", EntryPoint = "PluginUnload")]
		private static extern void PluginUnload();


        /// <summary>
        /// Default constructor, do not need to do anything, but must exist
        /// </summary>
        public FilterFactory3() { }

        FilterNode CreateFilterNode(string filter, int preset)
        {
            try
            {
                FilterNode filterNode = new FilterNode(filter);

				// A negative preset means no preset, which is how CreateFilter asks for the
				// default filter.
				if (preset >= 0)
				{
					string[] presets = filterNode.StandardFilter.PresetDescriptions;
					// An index past the last preset is ignored and the default filter settings are
					// kept.
					if (preset < presets.Length)
					{
						Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary.StandardFilter presetFilter =
							Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary.StandardFilter.CreateFromPreset(
							filterNode.StandardFilter.GetType(), preset, presets[preset]);

						// If the preset cannot be built, the filter created from the name stays in
						// place.
						if (presetFilter != null)
						{
							filterNode.StandardFilter = presetFilter;
						}
					}
				}

                // These settings are applied after any preset swap, so they hold whichever
                // StandardFilter ends up attached.
                filterNode.Visible = true;
                filterNode.StandardFilter.Enabled = true;
                filterNode.StandardFilter.ExpandBoundingBox = false;

                return filterNode;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public IFilterObject CreateFilterEx(string filter, int preset)
        {
            FilterNode filterNode = CreateFilterNode(filter, preset);
            if (filterNode != null)
            {
                return new FilterObject(filterNode);
            }
            return null;
        }


        /// <summary>
        /// Standard function to create/initialize a new filter object
        /// </summary>
        /// <param name="filter">the "Smart Object" name (short name, no spaces) ie "Bevel" </param>
        /// <returns>an initialized/populated FilterObject</returns>
        public IFilterObject CreateFilter(string filter)
        {
            return CreateFilterEx(filter,-1);
        }

        ///<summary>
        ///    Function to query for the number of presets are available for a given filter
        /// </summary>
        ///<param name = "filter">the "Smart Object" name (short name, no spaces) ie "Bevel" </param>
        ///<returns> the number of presets (default 0) </returns>
        public int PresetCount(string filter)
        {
            FilterNode filterNode = new FilterNode(filter);
            // A filter with no preset list reports zero presets.
            if (filterNode.StandardFilter.PresetDescriptions == null)
            {
                return 0;
            }
            return filterNode.StandardFilter.PresetDescriptions.Length;
        }

        /// <summary>
        /// Function to get the preset descriptions (localized string)
        /// </summary>
        /// <param name="filter">the "Smart Object" name (short name, no spaces) ie "Bevel"</param>
        /// <param name="preset">the preset index</param>
        /// <returns>The localized preset description</returns>
        public string PresetDescription(string filter, int preset)
        {
            FilterNode filterNode = new FilterNode(filter);
			// The preset index is not range-checked here, so an index outside the preset list
			// throws.
			string key = filterNode.StandardFilter.PresetDescriptions[preset];
			if (!key.StartsWith("_"))
			{
				// A description such as "Soft Glow" becomes the resource key "_Soft_Glow".
				key = "_" + key.Replace(' ', '_');
				// A display string that still starts with an underscore is taken as a missing
				// resource, so the "_preset" prefixed key is tried instead, e.g.
				// "_preset_Soft_Glow".
				if (Sony.RaldaVo.TextGen.CorePrimitives.ResManager.GetDisplayString( 
					filterNode.StandardFilter.GetType(), key).StartsWith("_"))
				{
					key = "_preset" + key;
				}
			}
			return Sony.RaldaVo.TextGen.CorePrimitives.ResManager.GetDisplayString(
				filterNode.StandardFilter.GetType(), key);
        }


		#region Serialization Utilities

		internal static object Deserialize(Type type, UCOMIStream stream, int cbStream)
		{
			object obj = null;

			try
			{
				Stream strm = new MemoryStream();

				long streamLength = (long)cbStream;

				byte[] buffer = new byte[4096];
				while (streamLength > 0)
				{
					int nBytes = (int)System.Math.Min(streamLength, buffer.Length);
					// Each pass reads a full chunk and ignores the count actually read, so the
					// loop always consumes exactly cbStream bytes; a short read from the COM
					// stream would leave stale buffer bytes in the copy.
					stream.Read(buffer, nBytes, new IntPtr(0));
					streamLength -= nBytes;
					strm.Write(buffer, 0, nBytes);
				}

				strm.Seek(0, SeekOrigin.Begin);

				obj = Sony.RaldaVo.TextGen.CorePrimitives.SerializerCache.Deserialize(strm, true, type);
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				// The caller's COM stream reference is released here on every path, so callers
				// must not use or release the stream after this returns.
				if (Marshal.IsComObject(stream)) Marshal.ReleaseComObject(stream);
			}

			return obj;
		}

		internal static void CopyStream(UCOMIStream streamTarget, Stream streamSrc, bool seekSrcToOrigin)
		{
			try
			{
				if (seekSrcToOrigin)
				{
					streamSrc.Seek(0, SeekOrigin.Begin);
				}

				// Only the bytes from the current position to the end are copied; a source of 1000
				// bytes at position 200 copies 800.
				long chunkSize = streamSrc.Length - streamSrc.Position;

				byte[] buffer = new byte[4096];
				while (chunkSize > 0)
				{
					int nBytes = streamSrc.Read(buffer, 0, (int)System.Math.Min(chunkSize, buffer.Length));
					chunkSize -= nBytes;
					// A zero-byte read means the source ended before its reported length, so the
					// loop stops instead of spinning forever.
					if (nBytes < 1)
					{
						break;
					}
					streamTarget.Write(buffer, (int)nBytes, new IntPtr(0));
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				// CopyStream releases the target COM stream, and Serialize releases the same
				// stream again in its own finally block.
				if (Marshal.IsComObject(streamTarget)) Marshal.ReleaseComObject(streamTarget);
			}
		}

		internal static void Serialize(object obj, UCOMIStream stream)
		{
			Stream strm = null;

			try
			{
				strm = new MemoryStream();

				SerializerCache.Serialize(obj, strm);

				CopyStream(stream, strm, true);
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				if (strm != null)
				{
					strm.Close();
				}
				if (Marshal.IsComObject(stream)) Marshal.ReleaseComObject(stream);
			}
		}
		#endregion

        /// <summary>
        /// Standard function to initialize the filter for an OpenCL Implementation (pass in novc_compile_program pointer)
        /// </summary>
        /// <param name="pOpenCLCompileProgram">pinter to novc_compile_program function</param>
        public void Load(IntPtr pOpenCLCompileProgram)
        {
            PluginLoad(pOpenCLCompileProgram);
        }

		#region IFilterFactory Members

	

		/// <summary>
		/// Standard function to Unload Filter
		/// </summary>
		public void Unload()
		{
			PluginUnload();
		}

		#endregion
	}
}
