/*
 * Exposes a marker list whose count and items come from an IMarkerCOM on every request. GetItem
 * asks for the position and type at an index, and CreateMarker builds the matching Marker subclass
 * over the same COM object. Add and Remove hand the work to the marker itself after checking that
 * it belongs to this COM object.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using Marshal=System.Runtime.InteropServices.Marshal;

namespace Sony.Vegas
{
	public class Markers : BaseList
    {
        private IMarkerCOM myCOM;

        internal Markers(IMarkerCOM com)
        {
            myCOM = com;
        }

        internal override sealed int GetCount()
        {
            int count = 0;

            myCOM.GetCount(out count);
            return count;
        }

        internal override sealed object GetItem(int index)
        {
            long position = long.MinValue;
            MarkerType type = MarkerType.Unknown;

            myCOM.GetMarkerIDForTypeIndex(index, out position, out type);
            return CreateMarker(type, position);
        }

        public Marker this[int index]
        {
            get
            {
                return (Marker)base[index];
            }
            set
            {
                Insert(index, value);
            }
        }

        /// <summary>
        /// Seven marker types map to their classes; any other value, Unknown included, throws
        /// ArgumentException with the localized errInvalidMarkerType text.
        /// </summary>
        internal Marker CreateMarker(MarkerType typeID, long position)
        {
            switch (typeID)
            {
                case MarkerType.Marker:
                    return new Marker(myCOM, position);
                case MarkerType.Region:
                    return new Region(myCOM, position);
                case MarkerType.CDMarker:
                    return new CDMarker(myCOM, position);
                case MarkerType.CDRegion:
                    return new CDRegion(myCOM, position);
                case MarkerType.Command:
                    return new CommandMarker(myCOM, position);
                case MarkerType.MediaMarker:
                    return new MediaMarker(myCOM, position);
                case MarkerType.MediaRegion:
                    return new MediaRegion(myCOM, position);
                default:
                    throw new ArgumentException(Vegas.LRZ("errInvalidMarkerType"));
            }
        }

        /// <summary>
        /// A non-Marker item throws InvalidCastException from the cast, and a marker tied to
        /// another IMarkerCOM throws ArgumentException. The return value is whatever AddSelf gives.
        /// </summary>
        public override int Add(object item)
        {
            Marker marker = (Marker)item;

            if (!marker.IsMarkerCOM(myCOM))
                throw new ArgumentException(Vegas.LRZ("errInvalidMarkerType"));

            return marker.AddSelf(myCOM);
        }

        /// <summary>
        /// Unlike Add, this ignores null, non-Marker and foreign items silently.
        /// </summary>
        public override void Remove(object item)
        {
            Marker marker = item as Marker;
            if (null == marker)
                return;

            if (!marker.IsMarkerCOM(myCOM))
                return;

            marker.RemoveSelf();
        }
    }
}
