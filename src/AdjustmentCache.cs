/*
 * Stores a module's adjustment table in a versioned text file and reads it back. The constructor
 * trims the serial number and loads the file straight away. Derived classes supply the file name
 * and extension, and they parse, write and clear the entries. The file holds a version line, then
 * the calibration date, then the entries. Dispose saves the table once, and only when Dirty is
 * set.
 */
using System;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.M9xxxSupport
{
    [ComVisible(false)]
    public abstract class AdjustmentCache : IDisposable
    {
        #region Cache Module Entry: Save and Load methods

        readonly protected string mModelNumber;
        readonly protected IApiSession mSession;

        protected abstract string GetFileExtension();
        protected abstract string GetCalFileName();

        protected abstract void LoadAllEntries(StreamReader reader);
        protected abstract void SaveAllEntries(StreamWriter writer);
        public abstract void Clear();
        #endregion

        #region Construction
        protected AdjustmentCache(string serialNumber, IApiSession session, string model)
        {
            mSession = session;
            mModelNumber = model;
            this.ModuleSerialNumber = serialNumber.Trim();
            LoadTable();
        }

        protected AdjustmentCache(string serialNumber, IApiSession session)
            : this(serialNumber, session, string.Empty)
        { }
        #endregion

        #region Cache Table Management
        /// <summary>
        /// LoadTable reads entries only when the file's first line matches this text exactly;
        /// SaveTable writes it as that first line.
        /// </summary>
        protected virtual string GetVersionInfo() => "Version,1";

        public string ModuleSerialNumber { get; protected set; }
        public DateTime CalibratedOn { get; protected set; }

        /// <summary>
        /// SaveTable returns at once unless this is set, and it clears the flag only after a
        /// complete write.
        /// </summary>
        protected bool Dirty { get; set; }

        public void StampCalibration(DateTime on)
        {
            this.CalibratedOn = on;
        }

        protected virtual string GetFilePath()
        {
            string filename = GetCalFileName() + GetFileExtension();
            return Support.CreateDirectory(true, "M9383A", filename);
        }

        protected void LoadTable()
        {
            // Clearing first means a missing, mismatched or unreadable file leaves an empty table.
            Clear();

            string filepath = GetFilePath();

            if (File.Exists(filepath))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(filepath))
                    {
                        // A version mismatch skips the date and the entries without any error.
                        if (reader.ReadLine() == GetVersionInfo())
                        {
                            // The invariant culture matches the format SaveTable writes, so files
                            // read the same under any locale.
                            this.CalibratedOn = DateTime.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                            this.LoadAllEntries(reader);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any read or parse failure goes to the session error log with only the
                    // original message.
                    mSession.ErrorLog.ThrowException(new InternalApplicationException(e.Message));
                }
            }

        }

        protected void SaveTable()
        {
            if (!Dirty) return;

            string filepath = GetFilePath();
            try
            {
                if (File.Exists(filepath))
                {
                    // The old file is renamed with the current tick count placed before the
                    // extension, so "S1.ext" becomes "S1" + ticks + ".ext".
                    if (ShouldKeepExistingFile())
                    {
                        string filenameWithoutExtension = filepath.Substring(0, filepath.Length - this.GetFileExtension().Length);
                        string longerfile = filenameWithoutExtension + DateTime.Now.Ticks + GetFileExtension();
                        Directory.Move(filepath, longerfile);
                    }
                    else
                        File.Delete(filepath);
                }

                using (StreamWriter writer = new StreamWriter(filepath))
                {
                    writer.WriteLine(GetVersionInfo());
                    writer.WriteLine(CalibratedOn.ToString(CultureInfo.InvariantCulture));

                    SaveAllEntries(writer);
                }
                Dirty = false;
            }
            catch (Exception e)
            {
                mSession.ErrorLog.ThrowException(new InternalApplicationException(e.Message));
            }
        }

        /// <summary>
        /// Override this to return false to delete the previous file instead of keeping it.
        /// </summary>
        protected virtual bool ShouldKeepExistingFile() => true;

        #region IDisposable Members
        protected bool mDisposed;
        protected abstract object GetTable();
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // This flag means repeated Dispose calls save at most once.
            if (!mDisposed)
            {
                if (disposing)
                {
                    // Locking the derived class's table object makes the final save wait for other
                    // code that locks the same object.
                    lock (this.GetTable())
                    {
                        SaveTable();
                    }
                }

                mDisposed = true;
            }

        }
        #endregion
        #endregion
    }
}
