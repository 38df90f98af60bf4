using System;
using System.Collections.Generic;
using Sony.Vegas;


namespace Sony.RaldaVo.Archive
    {
    /** Removes all the takes that aren't active from the clips in the project.

    Inactive takes are deleted when a project is archived, as they are not
    shown in the event Properties, making them difficult for a user to
    manipulate or review.
    */
    public class RemoveTakes : SinglethreadStep
        {


        SaveProject m_project;


        public RemoveTakes (SaveProject sp)
            {
            m_project = sp;
            m_text = String.Format (LocalizedStrings.Label_Progress_RemovingMedia, System.IO.Path.GetFileName (sp.oldPath));
            DoWork += RemoveTakes_DoWork;
            }


        void RemoveTakes_DoWork ()
            {
            foreach (Track track in m_project.project.Tracks)
                {
                foreach (TrackEvent evt in track.Events)
                    {
                    Takes takes = evt.Takes;
                    // Iterates backwards so that removing a take does not shift the indices of
                    // takes still to be visited; a forward loop would skip the take after each
                    // removal.
                    for (int i = takes.Count - 1; i >= 0; i--)
                        {
                        Take take = takes[i];
                        // Only the active take survives, so each event is left with at most one
                        // take.
                        if (!take.IsActive)
                            takes.Remove (take);
                        }
                    }
                }
            }
        }
    }
