/*
 * Learns folder moves from items whose new location was found and tries them on other offline
 * items. After each successful resolution the old and new folder paths are compared from their
 * ends, and the differing parts before the common tail become a transform from the old prefix to
 * the new prefix. Each distinct transform is stored once in m_pathTransforms. FindOffLineItem
 * applies the stored transforms to an offline item's full path and returns the first result that
 * exists on disk.
 */
namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
    using System;
    using System.Collections;
    using System.IO;

    public class SuccessfulPathTransformsStrategy : ResolverStrategyBase, IFindItemStrategy
    {
        /// <summary>
        /// Example: old folder segments Media, Audio, Loops, Drums and new segments Archive, Loops,
        /// Drums share the tail Loops, Drums, compared case-insensitively, so the transform maps
        /// Media\Audio to Archive. Nothing is stored when the old prefix is empty, meaning every
        /// old segment lies in the common tail, or when both prefixes are the same string.
        /// </summary>
        public void AddSuccesfulPathTransform( OMRItem resolvedItem )
        {
            IList oldParts = Sony.RaldaVo.Kernel.FileSystemUtils.Split( Path.GetDirectoryName( resolvedItem.OfflineItem.FullPath ) );
            IList newParts = Sony.RaldaVo.Kernel.FileSystemUtils.Split( Path.GetDirectoryName( resolvedItem.ResolvedFile ) );
            int shorterCount = Math.Min( oldParts.Count, newParts.Count );
            int matchingTail = 0;
            while( matchingTail < shorterCount )
            {
                string oldName = (string) oldParts[ oldParts.Count - matchingTail - 1 ];
                string newName = (string) newParts[ newParts.Count - matchingTail - 1 ];
                if( string.Compare( newName, oldName, true ) != 0 )
                {
                    break;
                }
                matchingTail++;
            }
            string oldPathChunk = string.Empty;
            string newPathChunk = string.Empty;
            // Builds each chunk from its own path's leading segments that precede the matching
            // tail, so paths of different depth are captured whole.
            for( int i = 0; i < ( oldParts.Count - matchingTail ); i++ )
            {
                oldPathChunk = Path.Combine( oldPathChunk, (string) oldParts[ i ] );
            }
            for( int i = 0; i < ( newParts.Count - matchingTail ); i++ )
            {
                newPathChunk = Path.Combine( newPathChunk, (string) newParts[ i ] );
            }
            if( ( oldPathChunk != string.Empty ) && ( oldPathChunk != newPathChunk ) )
            {
                PathTransform transform = new PathTransform( oldPathChunk, newPathChunk );
                // The duplicate check uses the overloaded ==, which compares both chunks ordinally
                // and case-sensitively.
                foreach( PathTransform stored in this.m_pathTransforms )
                {
                    if( stored == transform )
                    {
                        transform = null;
                        break;
                    }
                }
                if( transform != null )
                {
                    this.m_pathTransforms.Add( transform );
                }
            }
        }

        public string FindOffLineItem(IItem offlineItem, IStrategyFeedback iFeedback)
        {
            ItemCompareAttributes attributes = new ItemCompareAttributes();
            attributes.SizeInBytes = offlineItem.SizeInBytes;
            attributes.LastModifiedUtcRounded = offlineItem.LastModifiedUtcRounded;
            // Transforms are tried in the order they were learned; an empty string means none of
            // them produced an existing file.
            foreach( PathTransform transform in this.m_pathTransforms )
            {
                string path = transform.ApplyTransform( offlineItem.FullPath );
                if( File.Exists( path ) )
                {
                    return path;
                }
            }
            return string.Empty;
        }

        private IList m_pathTransforms = new ArrayList();

        private class PathTransform
        {
            private string m_oldPathChunk;
            private string m_newPathChunk;

            public PathTransform( string oldPathChunk, string newPathChunk )
            {
                this.m_oldPathChunk = oldPathChunk;
                this.m_newPathChunk = newPathChunk;
            }

            /// <summary>
            /// Replaces every occurrence of the old chunk, case-sensitively. A path that does not
            /// contain the chunk comes back unchanged, and then matches only if that original path
            /// exists.
            /// </summary>
            public string ApplyTransform( string oldPath )
            {
                return oldPath.Replace( this.m_oldPathChunk, this.m_newPathChunk );
            }

            public override bool Equals( object obj )
            {
                PathTransform transform = obj as PathTransform;
                if( ( ( transform != null ) && ( this.m_oldPathChunk == transform.m_oldPathChunk ) ) && ( this.m_newPathChunk == transform.m_newPathChunk ) )
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Two null operands are equal; a single null operand is unequal because Equals rejects
            /// null.
            /// </summary>
            public static bool operator ==( PathTransform x, PathTransform y )
            {
                if( !ReferenceEquals( x, null ) )
                {
                    return x.Equals( y );
                }
                return ( ReferenceEquals( y, null ) || y.Equals( x ) );
            }

            public static bool operator !=( PathTransform x, PathTransform y )
            {
                return !( x == y );
            }

            public override int GetHashCode()
            {
                int hashCode = base.GetHashCode();
                if( this.m_oldPathChunk != null )
                {
                    hashCode *= this.m_oldPathChunk.GetHashCode();
                }
                if( this.m_newPathChunk != null )
                {
                    hashCode *= this.m_newPathChunk.GetHashCode();
                }
                return hashCode;
            }
        }
    }
}
