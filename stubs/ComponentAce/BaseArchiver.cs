// Stand-in for the archiver's base class (not served by any registry): only the options, properties
// and the five events that Program.ExtractFilesFromFirmware uses. ZipForge does the work.
using System;
using System.IO;

namespace ComponentAce.Compression.Archiver
{
    /// <summary>
    /// Extraction options.
    /// </summary>
    public class ArchiverOptions
    {
        /// <summary>
        /// True: a file is written under its stored path; false: under its file name alone.
        /// </summary>
        public bool CreateDirs;
        /// <summary>
        /// Always replaces an existing file; any other mode keeps it.
        /// </summary>
        public OverwriteMode Overwrite;
        public bool FlushBuffers;
        public bool ReplaceReadOnly;
        /// <summary>
        /// A mask's folder also matches the files in its subfolders.
        /// </summary>
        public bool Recurse;
    }

    public class BaseArchiver : IDisposable
    {
        public delegate void OnConfirmProcessFileDelegate(object sender, string fileName, ProcessOperation operation, ref bool confirm);
        public delegate void OnExtractFileDelegate(object sender, ref string fileName, ref FileAttributes fileAttr, string comment);
        public delegate void OnFileProgressDelegate(object sender, string fileName, double progress, ProcessOperation operation, ProgressPhase progressPhase, ref bool cancel);
        public delegate void OnProcessFileFailureDelegate(object sender, string fileName, ProcessOperation operation, int nativeError, int errorCode, string errorMessage, ref FailureAction action);
        public delegate void OnDiskFullDelegate(object sender, int volumeNumber, string volumeFileName, ref bool cancel);

        /// <summary>
        /// Raised first for each file; confirm false skips it.
        /// </summary>
        public event OnConfirmProcessFileDelegate OnConfirmProcessFile;
        /// <summary>
        /// Raised before a file is written; the handler may change its name and attributes.
        /// </summary>
        public event OnExtractFileDelegate OnExtractFile;
        /// <summary>
        /// Start, Process for each block written, End; cancel stops the extraction.
        /// </summary>
        public event OnFileProgressDelegate OnFileProgress;
        /// <summary>
        /// A file could not be extracted: Retry tries it again, Ignore goes on, Abort throws (also
        /// when there is no handler).
        /// </summary>
        public event OnProcessFileFailureDelegate OnProcessFileFailure;
        /// <summary>
        /// A write failed for want of space: cancel (or no handler) throws, else the file is tried
        /// again.
        /// </summary>
        public event OnDiskFullDelegate OnDiskFull;

        public ArchiverOptions Options = new ArchiverOptions();
        public string FileName = "";
        public string Password = "";
        /// <summary>
        /// Folder the files are extracted to, joined to their names with '\' as on the controller.
        /// </summary>
        public string BaseDir = "";

        protected bool ConfirmProcessFile(string fileName)
        {
            bool confirm = true;
            if (OnConfirmProcessFile != null)
                OnConfirmProcessFile(this, fileName, ProcessOperation.Extract, ref confirm);
            return confirm;
        }

        protected void ExtractFile(ref string fileName, ref FileAttributes fileAttr, string comment)
        {
            if (OnExtractFile != null)
                OnExtractFile(this, ref fileName, ref fileAttr, comment);
        }

        /// <summary>
        /// Returns true when the handler cancels.
        /// </summary>
        protected bool FileProgress(string fileName, double progress, ProgressPhase phase)
        {
            bool cancel = false;
            if (OnFileProgress != null)
                OnFileProgress(this, fileName, progress, ProcessOperation.Extract, phase, ref cancel);
            return cancel;
        }

        protected FailureAction ProcessFileFailure(string fileName, string errorMessage)
        {
            FailureAction action = FailureAction.Abort;
            if (OnProcessFileFailure != null)
                OnProcessFileFailure(this, fileName, ProcessOperation.Extract, 0, 0, errorMessage, ref action);
            return action;
        }

        /// <summary>
        /// Returns true when the extraction is to end.
        /// </summary>
        protected bool DiskFull(string volumeFileName)
        {
            bool cancel = OnDiskFull == null;
            if (!cancel)
                OnDiskFull(this, 0, volumeFileName, ref cancel);
            return cancel;
        }

        public virtual void Dispose()
        {
        }
    }
}
