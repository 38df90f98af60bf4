namespace Sony.Vegas
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using Sony.Vegas;

	/// <summary>The BaseMarkerList class is a base class for the list of markers in a Project and any media. 
	/// You would generally not need to use this class directly.</summary>
	public abstract class BaseMarkerList<T> : BaseList<T> where T: Marker, new()
	{
		/// <summary>The Project that owns the markers in this list.</summary>
		protected Project myProject;

		/// <summary>The type of markers in this list.</summary>
		protected MarkerType myMarkerType;

		/// <summary>The external COM interface to the list of markers.</summary>
		protected IMarkerCOM myCOM;

		internal void Initialize(Project project, MarkerType type, IMarkerCOM com)
		{
			myProject = project;
			myMarkerType = type;
			myCOM = com;
		}

		protected override int GetCount()
		{
			int count = 0;
			myCOM.GetCount(out count);
			return count;
		}

		protected virtual void InitializeItem(T item, uint markerID)
		{
			item.Initialize(myProject, myCOM, markerID);
		}

		protected override T GetItem(int index)
		{
			MarkerType markerType = MarkerType.Unknown;
			uint markerID = 0;
			// The type COM returns is ignored; the item is always built as T, the list's element
			// type.
			myCOM.GetMarkerIDForTypeIndex(index, out markerType, out markerID);
			// The new() constraint lets the list create an empty item and attach it to the
			// existing marker id.
			T item = new T();
			InitializeItem(item, markerID);
			return item;
		}

		protected override int BaseIndex(T item)
		{
			return item.Index;
		}

		protected override int BaseAdd(T item)
		{
			// Adding an item of the wrong type throws, while removing one just returns false.
			if (!item.IsType(myMarkerType)) throw new System.ArgumentException(Vegas.LRZ("errInvalidMarkerType"));
			return item.AddSelf(myProject, myCOM);
		}

		protected override bool BaseRemove(T item)
		{
			// A wrong-type item is not treated as an error on removal, only reported as not
			// removed.
			if (!item.IsType(myMarkerType)) return false;
			return item.RemoveSelf();
		}
	};

	/// <summary>The BaseMediaMarkerList class is a base class for the list of markers for media. You would generally 
	/// not need to use this class directly.</summary>
	public class BaseMediaMarkerList<T> : BaseMarkerList<T>  where T: Marker, IMediaMarker, new()
	{
		/// <summary>The Media that owns the markers in this list.</summary>
		protected uint myMediaID;

		internal void Initialize(Project project, MarkerType type, IMarkerCOM com, uint mediaID)
		{
			Initialize(project, type, com);
			myMediaID = mediaID;
		}

		/// <summary>
		/// Media items need the media id as well, so they are set up through the IMediaMarker
		/// overload instead of the base one.
		/// </summary>
		protected override void InitializeItem(T item, uint markerID)
		{
			((IMediaMarker)item).Initialize(myProject, myCOM, markerID, myMediaID);
		}

		protected override int BaseIndex(T item)
		{
			// A marker owned by another media is reported as not in this list instead of giving
			// its index there.
			if (!item.IsOwner(myMediaID)) return -1;
			return item.Index;
		}
	};

	/// <summary>The MarkerList class represents a list of Markers in a Project.</summary>
	public class MarkerList : BaseMarkerList<Marker>
	{
	};

	/// <summary>The RegionList class represents a list of Regions in a Project.</summary>
	public class RegionList : BaseMarkerList<Region>
	{
	};

	/// <summary>The CDMarkerList class represents a list of CDMarkers in a Project.</summary>
	public class CDMarkerList : BaseMarkerList<CDMarker>
	{
	};

	/// <summary>The CDRegionList class represents a list of CDRegions in a Project.</summary>
	public class CDRegionList : BaseMarkerList<CDRegion>
	{
	};

	/// <summary>The CommandMarkerList class represents a list of CommandMarkers in a Project.</summary>
	public class CommandMarkerList : BaseMarkerList<CommandMarker>
	{
	};

	/// <summary>The MediaMarkerList class represents a list of Markers in a Media. Its markers are read-only.</summary>
	public class MediaMarkerList : BaseMediaMarkerList<MediaMarker>
	{
	};

	/// <summary>The MediaRegionList class represents a list of Regions in a Media. Its regions are read-only.</summary>
	public class MediaRegionList : BaseMediaMarkerList<MediaRegion>
	{
	};

}
