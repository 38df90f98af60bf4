using System;
using System.Collections;
using System.ServiceProcess;

using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.MediaMgr.DataAccess;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>Manages the media libraries.</summary>
    public interface IMediaLibraryMgr : IDisposable
    {
        /// <summary>Name of the default library.</summary>
        string DefaultLibraryName { get; }

        /// <summary>Default folder of the media libraries.</summary>
        string DefaultMediaLibDir { get; set; }

        /// <summary>Name of the reference library.</summary>
        string ReferenceLibraryName { get; }

        /// <summary>Open the library that was active last.</summary>
        void OpenLastActiveLibrary();

        /// <summary>Is the name valid for a library.</summary>
        bool IsValidLibraryName(string name);

        /// <summary>Get the template libraries.</summary>
        IList GetTemplateMediaLibraries();

        /// <summary>Get the reference libraries.</summary>
        IList GetReferenceMediaLibraries();

        /// <summary>Create a new library and open it.</summary>
        bool CreateNewAndOpen(string libraryName, string libraryDir, out MediaLibrary newLib);

        /// <summary>Create a library from a template and open it.</summary>
        bool CreateFromTemplateAndOpen(string libraryName, string libraryDir, MediaLibrary templateLib, out MediaLibrary newLib);

        /// <summary>Delete a library.</summary>
        void Delete(MediaLibrary lib);

        /// <summary>Open a library by name and folder.</summary>
        bool Open(string libraryName, string libraryDir, out MediaLibrary lib);

        /// <summary>Open a library.</summary>
        bool Open(MediaLibrary lib);

        /// <summary>Close a library.</summary>
        void Close(MediaLibrary lib);

        /// <summary>Get the active library.</summary>
        MediaLibrary GetActiveLibrary();

        /// <summary>Set the active library.</summary>
        void SetActiveLibrary(MediaLibrary lib);

        /// <summary>Get the reference library.</summary>
        MediaLibrary GetReferenceLibrary();

        /// <summary>Get the previously active library.</summary>
        MediaLibrary GetPreviouslyActiveLibrary();

        /// <summary>Set the reference library.</summary>
        void SetReferenceLibrary(MediaLibrary lib);

        /// <summary>Get the start mode of the database service.</summary>
        ServiceStartMode GetDatabaseServiceStartMode();

        /// <summary>Set the start mode of the database service.</summary>
        void SetDatabaseServiceStartMode(ServiceStartMode newMode);

        /// <summary>Create the data access and transaction managers for a library.</summary>
        void CreateDataAccessMgrs(MediaLibrary mediaLib, out IDataAccessMgr dataMgr, out ITxMgr txMgr);

        /// <summary>Create a worker that backs up a library.</summary>
        WorkerBase CreateBackupWorker(MediaLibrary lib, string filename);

        /// <summary>Do the files of the library exist.</summary>
        bool DoMediaLibraryFilesExist(string libraryName, string libraryDir);

        /// <summary>Back up a library.</summary>
        bool BackupMediaLibrary(MediaLibrary lib);

        /// <summary>Get the current schema version.</summary>
        int GetCurrentSchemaVersion();

        /// <summary>Handle a data access exception.</summary>
        void HandleException(DataAccessException e);
    }
}
