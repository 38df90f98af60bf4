using System;
using System.Collections;
using NullableTypes;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// An item in the media library.
    /// </summary>
    public interface IItem
    {
        /// <summary>Unique id of the item.</summary>
        Guid UniqueId { get; }

        /// <summary>Name shown for the item.</summary>
        string DisplayName { get; set; }

        /// <summary>Is the item offline.</summary>
        bool IsOffline { get; set; }

        /// <summary>Does the item hold audio.</summary>
        bool HasAudio { get; }

        /// <summary>Does the item hold video.</summary>
        bool HasVideo { get; }

        /// <summary>Does the item hold an image.</summary>
        bool HasImage { get; }

        /// <summary>Does the item hold MIDI.</summary>
        bool HasMIDI { get; }

        /// <summary>Is the item backed by a file.</summary>
        bool IsFileBacked { get; }

        /// <summary>Is the item for internal use only.</summary>
        bool IsInternalUse { get; set; }

        /// <summary>Rating of the item.</summary>
        int Rating { get; set; }

        /// <summary>Volume the item lives on.</summary>
        IVolume Volume { get; set; }

        /// <summary>Full path of the item.</summary>
        string FullPath { get; set; }

        /// <summary>Time of the last synchronization in UTC.</summary>
        DateTime LastSynchronizedUtcRounded { get; set; }

        /// <summary>Size of the item in bytes.</summary>
        NullableInt64 SizeInBytes { get; set; }

        /// <summary>Last modification time in UTC.</summary>
        NullableDateTime LastModifiedUtcRounded { get; set; }

        /// <summary>Creation time in UTC.</summary>
        NullableDateTime CreatedUtcRounded { get; set; }

        /// <summary>Product the item belongs to.</summary>
        Product Product { get; set; }

        /// <summary>Get a property of the given type.</summary>
        Property GetProperty(PropertyType pt);

        /// <summary>Add a property.</summary>
        void AddProperty(Property property);

        /// <summary>Remove a property.</summary>
        void RemoveProperty(Property property);

        /// <summary>Get all properties.</summary>
        ICollection GetAllProperties();

        /// <summary>Get the user defined properties.</summary>
        IList GetUserDefinedProperties();

        /// <summary>Get a user defined property by its id.</summary>
        Property GetUserDefinedProperty(Guid guid);

        /// <summary>Invalidate the summary properties.</summary>
        void InvalidateSummaryProperties();
    }
}
