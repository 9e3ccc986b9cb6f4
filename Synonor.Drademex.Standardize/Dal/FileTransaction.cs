using System;
using System.IO;
using System.Collections.Generic;
using Synonor.Drademex.Standardize.Model;
using System.Linq;

namespace Synonor.Drademex.Standardize.Dal
{
    /// <summary>
    /// The implementation for <c>ITransaction</c> object that wraps file transaction
    /// </summary>
    internal sealed class FileTransaction: ITransaction
    {
        #region PUBLIC METHODS
        /// <summary>
        /// Constructor with path
        /// </summary>
        public FileTransaction(string path, DalBinaryProvider dalBinaryProvider)
            : this(path)
        {
            // Keeps the provider so Dispose can end the transaction there; with the path-only
            // constructor Dispose does not.
            _dalBinaryProvider = dalBinaryProvider;
        }

        /// <summary>
        /// Constructor with path
        /// </summary>
        public FileTransaction(string path)
        {
            _transactionStarted = false;
            _path = path;
            _newFolders = new List<string>();
            _renamedFolders = new List<KeyValuePair<string, string>>();
            _restoredFiles = new List<string>();
        }

        #region ITransaction Members
        /// <summary>
        /// Gets the directory name for the configuration file tree.
        /// </summary>
        public string ConfigurationDirectoryName
        {
            get
            {
                return _path;
            }
        }

        /// <summary>
        /// Begins the transaction
        /// </summary>
        public void Begin()
        {
            lock (_lockObject)
            {
                if (_transactionStarted)
                {
                    throw new FileTransactionException("Transaction has already started");
                }
                _log.Debug("Transaction begin starts.");
                _transactionStarted = true;
                _log.Debug("Transaction begin success.");
            }
        }

        /// <summary>
        /// Commits the transaction
        /// </summary>
        public void Commit()
        {
            lock (_lockObject)
            {
                _log.Debug("Transaction commit starts.");
                // Commit order matters: the current originals are moved to .bak first, so the
                // .upsert.tmp copies can take their names without clashing.
                BackupFilesWithExtension(FileExtensionForUpsert);
                // The restored paths are kept in _restoredFiles after the backups are deleted.
                string[] restoredFiles = RestoreFilesWithExtension(FileExtensionForUpsert);
                // The .bak files are deleted only after every upsert file is in place, so a
                // failure partway still leaves the old data on disk.
                DeleteFilesWithExtension(FileExtensionForBackup);
                _restoredFiles.AddRange(restoredFiles);
                // Files and folders marked for delete are removed for good only at commit.
                DeleteFilesWithExtension(FileExtensionForDelete);
                DeleteFoldersWithExtension(FolderExtensionForDelete);
                // Folders created in the transaction are kept, so they are cleared here and
                // Dispose does not warn about them.
                _newFolders.Clear();
                _log.Debug("Transaction commit success.");
            }
        }
        /// <summary>
        /// Rolls back the transaction
        /// </summary>
        public void Rollback()
        {
            lock (_lockObject)
            {
                _log.Debug("Rollback starts.");
                // Items marked for delete get their names back, and pending upsert copies are
                // thrown away, so the originals stay as they were.
                RestoreFilesWithExtension(FileExtensionForDelete);
                RestoreFoldersWithExtension(FolderExtensionForDelete);
                DeleteFilesWithExtension(FileExtensionForUpsert);
                foreach (KeyValuePair<string, string> folder in Enumerable.Reverse(_renamedFolders))
                {
                    // Renames are undone last first, by moving each destination back to its
                    // source, so a folder renamed twice goes back through each of its names.
                    Directory.Move(folder.Value, folder.Key);
                }
                foreach (string folder in _newFolders)
                {
                    // Folders created in this transaction are deleted with all their contents,
                    // once the renames are undone and they stand at their created paths again.
                    Directory.Delete(folder, true);
                }
                _log.Debug("Rollback success.");
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Deterministic resource deallocation
        /// </summary>
        public void Dispose()
        {
            lock (_lockObject)
            {
                _log.Debug("Dispose starts.");
                Dispose(true);
                GC.SuppressFinalize(this);
                _log.Debug("Dispose success.");
            }
        }
        #endregion

        /// <summary>
        /// Rename / delete file to .delete.tmp
        /// </summary>
        /// <param name="sourceFilePath">File base path</param>
        internal static string DeleteFile(string sourceFilePath)
        {
            if (!File.Exists(sourceFilePath))
            {
                throw new FileTransactionException("Source file does not exists.");
            }
            string extendedFilePath = sourceFilePath + FileExtensionForDelete;
            if (File.Exists(extendedFilePath))
            {
                throw new FileTransactionException("Destination file exists.");
            }
            // Nothing is deleted yet; the file is only renamed with the delete suffix so Rollback
            // can restore it and Commit can remove it.
            File.Move(sourceFilePath, extendedFilePath);
            return extendedFilePath;
        }

        /// <summary>
        /// Rename / delete folder to .delete.tmp
        /// </summary>
        /// <param name="sourceFolderPath">Folder base path</param>
        internal static string DeleteDirectory(string sourceFolderPath)
        {
            if (!Directory.Exists(sourceFolderPath))
            {
                throw new FileTransactionException("Source folder does not exists.");
            }
            string extendedFolderPath = sourceFolderPath + FolderExtensionForDelete;
            if (Directory.Exists(extendedFolderPath))
            {
                throw new FileTransactionException("Destination folder exists.");
            }
            // The folder is only renamed with the delete suffix; Commit deletes it and Rollback
            // renames it back.
            Directory.Move(sourceFolderPath, extendedFolderPath);
            return extendedFolderPath;
        }

        /// <summary>
        /// Copy the file to a new file with extension .upsert.tmp, then return the path of new file
        /// </summary>
        /// <param name="filePath">File base path</param>
        internal static string UpsertFile(string filePath)
        {
            string upsertFilePath = filePath + FileExtensionForUpsert;
            if (File.Exists(filePath))
            {
                // A new file gets no copy; the returned upsert path is then written from scratch.
                // File.Copy throws if an upsert copy already exists.
                File.Copy(filePath, upsertFilePath);
            }
            return upsertFilePath;
        }

        /// <summary>
        /// Is used to access the correct / backed up version of the file corresponding to a BIN structure
        /// </summary>
        /// <param name="filePath">File base path</param>
        internal static string ReadFile(string filePath)
        {
            string upsertFilePath = filePath + FileExtensionForUpsert;
            if (File.Exists(upsertFilePath))
            {
                // A pending upsert copy takes priority over the original, so reads inside a
                // transaction see uncommitted changes.
                return upsertFilePath;
            }
            return filePath;
        }

        /// <summary>
        /// Creates a directory
        /// </summary>
        /// <param name="directoryPath">Directory path</param>
        internal string CreateDirectory(string directoryPath)
        {
            if (_newFolders.Contains(directoryPath) || Directory.Exists(directoryPath))
            {
                // The path is rejected if it already exists on disk or was already created in this
                // transaction.
                throw new FileTransactionException("Directory has been created.");
            }
            Directory.CreateDirectory(directoryPath);
            _newFolders.Add(directoryPath);
            return directoryPath;
        }

        /// <summary>
        /// Renames a directory
        /// </summary>
        /// <param name="sourceDirectoryName">Source directory path</param>
        /// <param name="destinationDirectoryName">Destination directory path</param>
        internal void RenameDirectory(string sourceDirectoryName, string destinationDirectoryName)
        {
            if (!Directory.Exists(sourceDirectoryName))
            {
                throw new FileTransactionException("Directory does not exists.");
            }
            if (Directory.Exists(destinationDirectoryName))
            {
                throw new FileTransactionException("Destination directory exists.");
            }
            Directory.Move(sourceDirectoryName, destinationDirectoryName);
            // The pair is stored as (source, destination), which Rollback reverses.
            _renamedFolders.Add(new KeyValuePair<string, string>(sourceDirectoryName, destinationDirectoryName));
        }

        #region PRIVATE METHODS
        /// <summary>
        /// Search files in the specified folder and sub-folders with a file pattern
        /// </summary>
        /// <param name="sourceFolder">Source folder</param>
        /// <param name="fileExtension">File pattern</param>
        private static FileInfo[] GetFiles(string sourceFolder, string fileExtension)
        {
            DirectoryInfo root = new DirectoryInfo(sourceFolder);
            // Searches the whole tree under the transaction path, including subfolders.
            return root.GetFiles(fileExtension, SearchOption.AllDirectories);
        }

        /// <summary>
        /// Restore files with a file extension
        /// </summary>
        /// <param name="fileExtension">File extension</param>
        private string[] RestoreFilesWithExtension(string fileExtension)
        {
            List<string> files = new List<string>();
            foreach (FileInfo fileInfo in GetFiles(_path, "*" + fileExtension))
            {
                // Only the trailing suffix is removed; a folder in the path that holds the suffix
                // keeps it until the folders are restored.
                string restoredFullName = fileInfo.FullName.Remove(fileInfo.FullName.Length - fileExtension.Length);
                fileInfo.MoveTo(restoredFullName);
                files.Add(restoredFullName);
            }
            return files.ToArray();
        }

        /// <summary>
        /// Restore folders with a folder extension
        /// </summary>
        /// <param name="folderExtension">Folder extension</param>
        private void RestoreFoldersWithExtension(string folderExtension)
        {
            DirectoryInfo root = new DirectoryInfo(_path);
            // Nested folders are restored before the folders that hold them, whose paths they
            // were listed under.
            foreach (DirectoryInfo subFolder in Enumerable.Reverse(root.GetDirectories("*" + folderExtension, SearchOption.AllDirectories)))
            {
                string restoredFullName = subFolder.FullName.Remove(subFolder.FullName.Length - folderExtension.Length);
                subFolder.MoveTo(restoredFullName);
            }
        }

        /// <summary>
        /// Delete files with a file extension pattern
        /// </summary>
        /// <param name="filePattern">File pattern</param>
        private void DeleteFilesWithExtension(string filePattern)
        {
            foreach (FileInfo fileInfo in GetFiles(_path, "*" + filePattern))
            {
                fileInfo.Delete();
            }
        }


        /// <summary>
        /// Delete folders with a folder extension
        /// </summary>
        /// <param name="fileExtension">Folder extension</param>
        private void DeleteFoldersWithExtension(string fileExtension)
        {
            DirectoryInfo root = new DirectoryInfo(_path);
            // Nested folders are deleted before the folders that hold them, which would take them
            // along first.
            foreach (DirectoryInfo subFolder in Enumerable.Reverse(root.GetDirectories("*" + fileExtension, SearchOption.AllDirectories)))
            {
                Directory.Delete(subFolder.FullName, true);
            }
        }

        /// <summary>
        /// Backup files with a file extension
        /// </summary>
        /// <param name="fileExtension">File extension</param>
        private void BackupFilesWithExtension(string fileExtension)
        {
            foreach (FileInfo fileInfo in GetFiles(_path, "*" + fileExtension))
            {
                // Leading and trailing dots are trimmed from the result after the suffix is
                // removed.
                string originalFullName = fileInfo.FullName.Replace(fileExtension, string.Empty).Trim(new char[] { '.' });
                string backedupFullName = originalFullName + FileExtensionForBackup;
                // Files with no original, which were created new in this transaction, need no
                // backup.
                if (File.Exists(originalFullName))
                {
                    FileInfo originalFileInfo = new FileInfo(originalFullName);
                    originalFileInfo.MoveTo(backedupFullName);
                }
            }
        }
        #endregion

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (string folder in _newFolders)
                {
                    // Creations and renames still recorded at dispose are only logged, not undone.
                    _log.Warn("New folder in transaction not committed: " + folder);
                }
                foreach (KeyValuePair<string, string> folder in _renamedFolders)
                {
                    _log.Warn("Renamed folder in transaction not committed: " + folder.Value);
                }
                _newFolders.Clear();
                _renamedFolders.Clear();
                if (_dalBinaryProvider != null)
                {
                    // Ends the transaction on the provider so it can start a new one.
                    _dalBinaryProvider.EndTransaction(this);
                }
            }
        }
        #endregion

        #region PRIVATE MEMBERS
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(FileTransaction));
        private object _lockObject = new object();
        internal const string FileExtensionForBackup = ".bak";
        /// <summary>
        /// The delete suffix is the same for files and folders.
        /// </summary>
        internal const string FileExtensionForUpsert = ".upsert.tmp";
        internal const string FileExtensionForDelete = ".delete.tmp";
        internal const string FolderExtensionForDelete = ".delete.tmp";
        private string _path;
        private DalBinaryProvider _dalBinaryProvider;
        private bool _transactionStarted;
        private List<string> _newFolders;
        private List<KeyValuePair<string, string>> _renamedFolders;
        private List<string> _restoredFiles;
        #endregion
    }
}
