/*
 * Wraps an optional LogFile so that archive code can log without null checks; with the
 * parameterless constructor, every AddLogEntry call is dropped silently.
 */
using System;
using Sony.Vegas;
using Sony.RaldaVo.Archive;

namespace Sony.RaldaVo.Archive
{
    public class ArchiveLogger
    {
        public ArchiveLogger()
        {
            _logger = null;
        }


        public ArchiveLogger(LogFile logger)
        {
            _logger = logger;
        }


        public LogFile LogFile
        {
            get { return _logger; }
        }


        public void AddLogEntry(String entry)
        {
            if (_logger != null)
            {
                _logger.AddLogEntry(entry);
            }
        }


        private readonly LogFile _logger;
    }
}
