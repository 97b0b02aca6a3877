// Stand-in for the product's common library (Autodesk.ZenlaTro.Common): a lock held by keeping a lock file open.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Autodesk.ZenlaTro.Common
{
    /// <summary>
    /// The code spells the lock types both ways; each pair has one value.
    /// </summary>
    public enum LockType
    {
        Shared = 0,
        Exclusive = 1,
        SHARED = Shared,
        EXCLUSIVE = Exclusive
    }

    /// <summary>
    /// A lock on a lock file, held by keeping the file open: a shared lock lets other shared
    /// holders open it too, an exclusive lock lets nobody else in. Locked tells whether the lock
    /// was obtained.
    /// </summary>
    public class FileLock : IDisposable
    {
        // How long UpgradeLock keeps trying while others still hold the file.
        private const int UpgradeTimeoutMs = 1000;
        private const int RetryDelayMs = 50;

        // Lock file full path -> number of shared holders in this process, or ExclusiveHolder.
        private static readonly Dictionary<string, int> s_holders = new Dictionary<string, int>(
            Path.DirectorySeparatorChar == '\\' ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        private const int ExclusiveHolder = -1;

        private readonly string m_fileName;
        private string m_key;
        private FileStream m_stream;
        private LockType m_lockType;

        public FileLock(string fileName, LockType lockType)
        {
            m_fileName = fileName;
            m_lockType = lockType;
            m_stream = Open(lockType);
        }

        public bool Locked
        {
            get { return m_stream != null; }
        }

        public LockType LockType
        {
            get { return m_lockType; }
        }

        /// <summary>
        /// Turns a held shared lock into an exclusive one, waiting a short while for other
        /// holders to let go. On failure the shared lock is taken again and false is returned.
        /// </summary>
        public bool UpgradeLock()
        {
            if (m_stream == null)
            {
                return false;
            }
            if (m_lockType == LockType.Exclusive)
            {
                return true;
            }
            Release();
            int waited = 0;
            FileStream stream = Open(LockType.Exclusive);
            while (stream == null && waited < UpgradeTimeoutMs)
            {
                Thread.Sleep(RetryDelayMs);
                waited += RetryDelayMs;
                stream = Open(LockType.Exclusive);
            }
            if (stream == null)
            {
                m_stream = Open(LockType.Shared);
                return false;
            }
            m_stream = stream;
            m_lockType = LockType.Exclusive;
            return true;
        }

        /// <summary>
        /// Turns a held exclusive lock into a shared one.
        /// </summary>
        public bool DowngradeLock()
        {
            if (m_stream == null)
            {
                return false;
            }
            if (m_lockType == LockType.Shared)
            {
                return true;
            }
            Release();
            m_stream = Open(LockType.Shared);
            if (m_stream == null)
            {
                // Someone took the file in between: try to get back the exclusive lock we had.
                m_stream = Open(LockType.Exclusive);
                return false;
            }
            m_lockType = LockType.Shared;
            return true;
        }

        /// <summary>
        /// Deletes the lock file while the lock is still held (the handle stays open until Dispose).
        /// </summary>
        public void DropFile()
        {
            if (m_stream != null && File.Exists(m_fileName))
            {
                File.Delete(m_fileName);
            }
        }

        public void Dispose()
        {
            Release();
        }

        private FileStream Open(LockType lockType)
        {
            if (string.IsNullOrEmpty(m_fileName))
            {
                return null;
            }
            string key;
            try
            {
                key = Path.GetFullPath(m_fileName);
            }
            catch (Exception)
            {
                return null;
            }
            lock (s_holders)
            {
                // Share modes of open files keep other processes out (on Windows); this table
                // does it inside the process, where not every runtime checks share modes.
                int holders;
                s_holders.TryGetValue(key, out holders);
                if (holders == ExclusiveHolder || (holders > 0 && lockType == LockType.Exclusive))
                {
                    return null;
                }
                FileShare share = lockType == LockType.Exclusive ? FileShare.Delete : FileShare.ReadWrite | FileShare.Delete;
                FileStream stream;
                try
                {
                    stream = new FileStream(key, FileMode.OpenOrCreate, FileAccess.ReadWrite, share);
                }
                catch (IOException)
                {
                    return null;
                }
                catch (UnauthorizedAccessException)
                {
                    return null;
                }
                s_holders[key] = lockType == LockType.Exclusive ? ExclusiveHolder : holders + 1;
                m_key = key;
                return stream;
            }
        }

        private void Release()
        {
            if (m_stream == null)
            {
                return;
            }
            lock (s_holders)
            {
                m_stream.Dispose();
                m_stream = null;
                int holders;
                if (s_holders.TryGetValue(m_key, out holders))
                {
                    if (holders == ExclusiveHolder || holders <= 1)
                    {
                        s_holders.Remove(m_key);
                    }
                    else
                    {
                        s_holders[m_key] = holders - 1;
                    }
                }
            }
        }
    }
}
