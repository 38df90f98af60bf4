/*
 * Converts an SVG document, read from a file or a resource, into a CanvasNode. It does this by
 * applying the embedded svg.xsl stylesheet and deserializing the result. Preconverted paths skip
 * the transform and are deserialized directly. The converted XML can be cached per lowercased path
 * in a static list that all instances share under a lock.
 */
using System;
using System.Collections;
using System.Security.Permissions;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Security.Policy;
using System.Xml.XPath;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
	public class SvgImport
	{
		public SvgImport()
		{
		}

		/// <summary>
		/// Path is assigned before delayedImport is cleared. So an import built here is never
		/// delayed, even for a '#' resource path.
		/// </summary>
		public SvgImport(string path)
		{
		    Path = path;
		    delayedImport = false;
		}

		#region Properties
		[XmlAttribute("path")]
		public string Path {
			get {
				return path;
			}
			
			set {
				// A null value throws at Trim. For example, "#logo.svg" becomes the resource path
				// "logo.svg".
				string pathValue = value.Trim();

		        if (pathValue.StartsWith("#")) {
				isResource = true;
		        
				// Only this branch sets delayedImport; a plain file path leaves it unchanged.
				delayedImport = true;
		        
				// strip off the leading # sign.
				pathValue = pathValue.Substring(1);
				}
				else {
   		 				   isResource = false;
				}
				
				path = pathValue;
			}
		}

		/// <summary>
		/// Resource paths are tested by opening and closing the resource stream; file paths are
		/// tested with File.Exists.
		/// </summary>
		public bool Exists(object resourceSpace) {
		if (isResource) {
		using (Stream rs = ResManager.GetStream(resourceSpace, path)) {
		  if (rs == null)
		    return false;
		  rs.Close(); 
		  return true;
		}
		}
		else {
		  return File.Exists(path);

		}
		
		}
		
		[XmlAttribute("preconverted")]
		public bool Preconverted {
			get {
				return preconverted;
			}
			
			set {
				preconverted = value;
			}
		}
		
		[XmlIgnore]
		public bool IsResourcePath {
			get {
				return isResource;
			}
		}
		#endregion
		
	    [XmlIgnore]
		public bool DelayedImport {
		    get {
			return delayedImport;
			}
		}
		

		/// <summary>
		/// Maps a lowercased path to a MemoryStream of converted XML. The key ignores resourceSpace
		/// and whether the path is a resource, and the shown code never removes entries.
		/// </summary>
		static SortedList cache = new SortedList();
		
		public CanvasNode Import(bool useCache, object resourceSpace) {
		// Preconverted content bypasses the cache and the XSLT step.
		if (preconverted) {
		  if (isResource) {
		    Stream str = ResManager.GetStream(resourceSpace, path);
		    return (CanvasNode)Node.Deserialize(str, resourceSpace, true);
		  }
		  else return (CanvasNode)Node.Deserialize(path);
		}
		
		if (useCache) {
		lock (cache) {
		String sKey = path.ToLower();
		
		if (cache.ContainsKey(sKey))
		{
		 Stream strCached = (Stream)cache[sKey];
         // The shared stream is left at its end by the previous read, so it is rewound. Both the
         // rewind and the read stay inside the lock so that threads do not move its position at
         // the same time.
         strCached.Seek(0, SeekOrigin.Begin);

		 return (CanvasNode)Node.Deserialize(strCached, resourceSpace, false);
	    }
		}
		}
		
		Stream xslStream = null;	
		
        XmlReader xslReader = null;
        MemoryStream ms = null;
        XmlDocument doc = null;
        XslTransform transform = null;
        Stream resStream = null;

	    CanvasNode final = null;
		
         // This empty Evidence is passed to XslTransform.Load along with a null resolver.
         Evidence e = new Evidence();
         
        try {
        xslStream = ResManager.GetStream(this, "svg.xsl");
        xslReader    = new XmlTextReader(xslStream);

        transform = new XslTransform();
		transform.Load(xslReader, null, e);
        doc = new XmlDocument();
        // A null resolver keeps XmlDocument from fetching external references such as DTDs while
        // loading the SVG.
        doc.XmlResolver = null;
        
        if (isResource) {
          resStream = ResManager.GetStream(resourceSpace, path);
          doc.Load(resStream);
        } else {
          doc.Load(path);
        }
        
        ms	 = new MemoryStream();

        transform.Transform(doc, new XsltArgumentList(), ms, null);
        
        ms.Seek(0, SeekOrigin.Begin);
        final = (CanvasNode)Node.Deserialize(ms, resourceSpace, false);
        // Rewinds after deserialization so the stream can go into the cache from its start.
        ms.Seek(0, SeekOrigin.Begin);

		// cache it if we can save it here
		if (useCache) {
		lock (cache) {
		  // Another thread may have cached the same path between the lookup and here, since
		  // the lock is released in between. Then ms is not added and is closed in finally.
		  if (!cache.ContainsKey(path.ToLower())) {
		    cache.Add(path.ToLower(), ms);
		    // Don't close it if we added it to the cache.
		    ms = null;
		  }
		}
		}

        }
        catch (Exception ex) {
        throw ex;
        }
        finally  {
        // When the stream was cached, ms was set to null, so it stays open for later cache hits.
        if (xslStream != null) 
          xslStream.Close();
        if (xslReader != null) 
          xslReader.Close();
        if (ms != null)
        	ms.Close();
        if (resStream != null)
        	resStream.Close();
        }
        return final;
		
		}
		
		#region Private Members
		string path;
		bool   isResource			 = false;
		
		bool  delayedImport		 = false;
		bool  preconverted	 = false;
		#endregion
	}
}
