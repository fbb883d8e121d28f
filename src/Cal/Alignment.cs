/*
 * Turns serialized calibration alignment tables into packed binary blocks and streams them to
 * hardware through subclass hooks. LoadAlignments scans the module catalog for ".cal" files,
 * Deserialize reads each through a type-restricted BinaryFormatter, and LoadAlignmentFromTable
 * parses the dotted TableID, caches descriptive fields and dispatches on header version. Version 1
 * tables are packed by ReadData into a word-aligned stream and sent in chunks via AllocateMemory
 * and Update. Version 2 tables are grouped per alignment id by DataID and written on demand for a
 * requested value. Failures are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Keysight.ModularInstruments.Core.Breckenridge.Module;
using Keysight.ModularInstruments.Core.FileSystem;
using Keysight.ModularInstruments.Core.Module;
using Keysight.ModularInstruments.Core.Register;
using Keysight.ModularInstruments.Core.Settings;
using Keysight.ModularInstruments.Core.Utility.Log;




namespace Keysight.ModularInstruments.M9xxxSupport.Cal
{
    /// <summary>
    /// Subclasses implement the four abstract members; the base class itself calls ResetAlignment,
    /// AllocateMemory and Update, while ApplyAlignment is not called from here.
    /// </summary>
    public abstract class Alignment
    {
        #region Public Constants

        /// <summary>
        /// Keys of a deserialized alignment table; TABLE_ID maps to a dotted string parsed by
        /// TableID and ALIGNMENT_ID to a boxed int, and both must be present for a table to be
        /// packed.
        /// </summary>
        public const string TABLE_ID = "TableID";
        public const string ALIGNMENT_DATE = "AlignmentDate";
        public const string TEMPERATURE = "Temperature";
        public const string ALIGNMENT_ID = "AlignmentID";
        public const string ALIGNMENT_NAME = "AlignmentName";
        public const string DATA = "Data";
        public const string ALIGNMENT_VERSION = "AlignmentVersion";
        /// <summary>
        /// Boxed float read only from header version 2 files, to place a file in its alignment's
        /// value-to-file map.
        /// </summary>
        public const string DATA_ID = "DataID";
        /// <summary>
        /// 1D tables read Start and Step as float and Number as int; 2D tables read the X keys the
        /// same way and the Y keys as float[], float[] and int[] with one element per row.
        /// </summary>
        public const string DATA_START_ENTRY = "Start";
        public const string DATA_STEP_SIZE = "Step";
        public const string DATA_LENGTH = "Number";
        public const string DATA_X_START_ENTRY = "StartX";
        public const string DATA_X_STEP_SIZE = "StepX";
        public const string DATA_X_LENGTH = "NumberX";
        public const string DATA_Y_START_ENTRY = "StartY";
        public const string DATA_Y_STEP_SIZE = "StepY";
        public const string DATA_Y_LENGTH = "NumberY";

        #endregion

        #region Protected Constants

        /// <summary>
        /// Returned by ReadData when a table cannot be packed, which makes the table-level
        /// WriteData skip allocation and transfer.
        /// </summary>
        protected const int INVALID_ALIGNMENT_ID = -1;
        /// <summary>
        /// Matched with Contains on lower-cased names, so the extension may appear anywhere in a
        /// file name, not just at its end.
        /// </summary>
        protected const string ALIGNMENT_FILE_EXTENSION = ".cal";
        /// <summary>
        /// Packed output is padded to multiples of this word size, and the pair of constants fixes
        /// how many sub-byte entries share one byte.
        /// </summary>
        protected const int NUM_BYTES_PER_WORD = 4;
        protected const int NUM_BITS_PER_WORD = 32;

        #endregion

        #region Public Enums

        /// <summary>
        /// Chooses whether OpenData opens a host path with a FileStream or reads the whole file
        /// from the module's own file system into memory.
        /// </summary>
        public enum FileSystemType
        {
            WindowsFileSystem,
            ModuleFileSystem
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// Header version 2 files grouped by alignment id; whether an id is present here changes
        /// how LoadAlignmentFromTable and CacheAlignmentFields treat a table and whether the
        /// value-based LoadAlignment can run.
        /// </summary>
        protected readonly MappedAlignments mMappedAlignments;

        /// <summary>
        /// Its SizeInBytes sets the largest byte count handed to each Update call.
        /// </summary>
        protected Buffer32 mFlashBuffer;

        /// <summary>
        /// Read after allocation, where a value of 1 counts as failure; writing 1 clears it.
        /// </summary>
        protected IBitField mErrorBitField;

        /// <summary>
        /// Alignment id to field name to value, filled by CacheAlignmentFields and read by
        /// GetValue; later tables with the same id overwrite earlier values field by field.
        /// </summary>
        protected Dictionary<int, Dictionary<string, object>> mAlignmentCachedFields;

        #endregion

        #region Abstract Methods

        protected abstract void ResetAlignment();

        public abstract void ApplyAlignment(IRegDriver driver);

        /// <summary>
        /// Called once per table with the total packed byte count, before the error check and
        /// before any Update call.
        /// </summary>
        protected abstract void AllocateMemory(CommonModule commonModule,int id, int totalSize);

        /// <summary>
        /// Receives the whole packed array plus an offset and count for one chunk; returning false
        /// stops the remaining chunks without further logging.
        /// </summary>
        protected abstract bool Update(CommonModule commonModule,byte[] data, int byteOffset, int byteCount);

        #endregion

        #region Structs

        /// <summary>
        /// Parsed from a "dimension.bitsPerEntry.headerVersion" string: "1.16.1" gives a 1D table
        /// of 16-bit entries with header version 1, and ToString rebuilds that form with invariant
        /// formatting.
        /// </summary>
        protected struct TableID
        {
            public int DataDimension;
            public int BitsPerEntry;
            public int HeaderVersion;
            private readonly char[] SEPARATOR;

            public TableID(string tableID)
            {
                SEPARATOR = new char[] {'.'};
                try
                {
                    var elements = tableID.Split(SEPARATOR);

                    DataDimension = Convert.ToInt32(elements[0]);
                    BitsPerEntry = Convert.ToInt32(elements[1]);
                    HeaderVersion = Convert.ToInt32(elements[2]);
                }
                catch (Exception e)
                {
                    // Any parse failure, including too few parts such as "1.16", zeroes all three
                    // fields; dimension 0 is then rejected by ReadData and header version 0 by
                    // LoadAlignmentFromTable.
                    DataDimension = 0;
                    BitsPerEntry = 0;
                    HeaderVersion = 0;

                    LogMessage(null, LogLevel.Error, String.Format("Alignment TableID, {0} is invalid: {1}", tableID, e.Message));
                }
            }

            public override string ToString()
            {
                return (DataDimension.ToString(CultureInfo.InvariantCulture) + '.' +
                        BitsPerEntry.ToString(CultureInfo.InvariantCulture) + '.' +
                        HeaderVersion.ToString(CultureInfo.InvariantCulture));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Null arguments are only logged; IsError and ClearError treat a null bit field as no
        /// error, while a null buffer shows up as an exception that the table-level WriteData
        /// catches and logs.
        /// </summary>
        protected Alignment(Buffer32 flashBuffer, IBitField errorBitField)
        {
            if ((flashBuffer == null) || (errorBitField == null))
            {
                LogMessage(null, LogLevel.Error, "The flash buffer and error register must be provided.");
            }

            mMappedAlignments = new MappedAlignments();
            mFlashBuffer = flashBuffer;
            mErrorBitField = errorBitField;
            mAlignmentCachedFields = new Dictionary<int, Dictionary<string, object>>();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Refreshes the register before reading Value, so the result reflects the hardware state
        /// after the latest command; a missing bit field reports no error.
        /// </summary>
        private bool IsError()
        {
            if (mErrorBitField != null)
            {
                LogMessage(null, LogLevel.Debug, "Checking the blaze error bit.");
                mErrorBitField.Read();
                return mErrorBitField.Value == 1;
            }

            LogMessage(null, LogLevel.Debug, "Blaze error bit field is null.");
            return false;
        }
    
        /// <summary>
        /// Allocates space for the whole packed block, stops after clearing the error bit if
        /// allocation raised it, and otherwise streams the data in flash-buffer-sized chunks.
        /// </summary>
        private void WriteData(CommonModule commonModule, int id, byte[] data)
        {
            int bytesToWritePerPeek = mFlashBuffer.SizeInBytes;
            var byteOffset = 0;
            int bytesRemaining = data.Length;

            LogMessage(commonModule,LogLevel.Debug, String.Format("Sending command to allocate memory for alignment id: {0}",id));

            AllocateMemory(commonModule,id, data.Length);

            if (IsError())
            {
                LogMessage(commonModule,LogLevel.Error, String.Format("Could not complete command.  Possible memory allocation error for alignment id: {0}",id));
                ClearError(commonModule);
                return;
            }

            LogMessage(commonModule, LogLevel.Info,String.Format("Writing alignment data to FPGA buffer for alignment id: {0}",id));

            // With a 1024-byte buffer and 2500 bytes of data, Update gets (0, 1024), (1024, 1024)
            // and (2048, 452); remaining then drops to -572 and the loop ends, so advancing by the
            // full chunk size never overshoots a call.
            while (bytesRemaining > 0)
            {
                var number = Math.Min(bytesToWritePerPeek, bytesRemaining);
                if (!Update(commonModule, data, byteOffset, number))
                {
                    break;
                }
                
                byteOffset += bytesToWritePerPeek;
                bytesRemaining -= bytesToWritePerPeek;
            }
        }

        /// <summary>
        /// Packs one table and sends it; any exception from packing or transfer is logged and
        /// swallowed so other tables can still load.
        /// </summary>
        private void WriteData(CommonModule module, Dictionary<string, object> table)
        {
            try
            {
                // Clearing first keeps a stale error from an earlier command from being taken as
                // this table's allocation failure.
                ClearError(module);

                var binary = new MemoryStream();

                LogMessage(module, LogLevel.Debug, "Reading alignment data.");

                var id = ReadData(table, binary);

                if (id != INVALID_ALIGNMENT_ID)
                {
                    LogMessage(module, LogLevel.Info, String.Format("Writing alignment data for alignment id: {0}", id));
                    // The packed bytes form whole 4-byte words: header fields are single words and
                    // each entries block is padded by ReadDataEntries.
                    WriteData(module, id, binary.ToArray());
                }
                else
                {
                    LogMessage(module, LogLevel.Error, "Could not write from memory stream to flash buffer.");
                }
            }
            catch (Exception e)
            {
                LogMessage(module, LogLevel.Error, String.Format("Load alignment failed.  Error: {0}", e.Message));
            }
        }
        #endregion


        #region Public Methods

        public virtual void InitializeAlignment(CommonModule module)
        {
            InitializeAlignment(module, null);
        }

        /// <summary>
        /// Clears subclass state through ResetAlignment before reloading every table; an exception
        /// from either step is logged with the module name.
        /// </summary>
        public virtual void InitializeAlignment(CommonModule module, object[] args)
        {
            try
            {
                ResetAlignment();
                LoadAlignments(module, args);
            }
            catch (Exception e)
            {
                LogMessage(module, LogLevel.Error, String.Format("Reload alignment failed for module: {0}.  Error: {1}", module.ModuleName, e.Message));
            }
        }

        public void LoadAlignments(CommonModule module)
        {
            LoadAlignments(module, null);
        }

        /// <summary>
        /// Optional args are alternating file name and table pairs that replace reading that file;
        /// keys must be lower case to match, because catalog names are lowered before lookup.
        /// </summary>
        public void LoadAlignments(CommonModule module, object[] args)
        {
            // The DisableLoadCal module setting, defaulting to false, turns all loading off.
            if (module.GetBooleanValue("DisableLoadCal", false) == false)
            {
                try
                {
                    var tableFilenameAndData = new Dictionary<string, Dictionary<string, object>>();

                    //Process the optional arguments.
                    if (args != null && args.Length > 1)
                    {
                        // With args {"a.cal", tableA}, a catalog item named "A.cal" is loaded from
                        // tableA instead of from the file; an odd-length array throws on the last
                        // pair, which aborts the whole load through the catch below, and a single
                        // argument is ignored.
                        for (var j = 0; j < args.Length; j+=2)
                        {
                            tableFilenameAndData[(string)(args[j])] = (Dictionary<string, object>)(args[j + 1]);
                        }
                    }

                    //Load the cal files.
                    foreach (IDirectoryItem item in module.FileSystem.Catalog)
                    {
                        string filename = item.Name.ToLower();

                        if (filename.Contains(ALIGNMENT_FILE_EXTENSION))
                        {
                            if (tableFilenameAndData.ContainsKey(filename))
                            {
                                // The original-case name is passed on, for messages and for
                                // reading from the file system.
                                LoadAlignmentFromTable(module, item.Name, tableFilenameAndData[filename]);
                            }
                            else
                            {
                                LoadAlignment(module, item.Name, FileSystemType.ModuleFileSystem);    
                            }                            
                        }
                    }
                }
                catch (Exception e)
                {
                    LogMessage(module, LogLevel.Error, String.Format("Load alignment failed for module: {0}.  Error: {1}", module.ModuleName, e.Message));
                }
            }
        }

        /// <summary>
        /// Deserialize may return null; LoadAlignmentFromTable logs that case and does nothing
        /// else.
        /// </summary>
        public void LoadAlignment(CommonModule module, string filename, FileSystemType fileSystemType)
        {
            var table = Deserialize(module, filename, fileSystemType);

            LoadAlignmentFromTable(module, filename, table);
        }

        /// <summary>
        /// Returns null, after logging, for an empty name, a stream that could not be opened, a
        /// root object that is not a string-keyed dictionary, or any exception while opening or
        /// reading.
        /// </summary>
        public static Dictionary<string, object> Deserialize(CommonModule module, string filename, FileSystemType fileSystemType)
        {
            Dictionary<string, object> table = null;

            if (string.IsNullOrEmpty(filename))
            {
                LogMessage(module,LogLevel.Error, "Alignment filename not specified.");
            }
            else
            {
                try
                {
                    LogMessage(module, LogLevel.Debug, String.Format("Opening alignment file: {0}", filename));

                    using Stream data = OpenData(module, filename, fileSystemType);

                    if (data == null)
                    {
                        LogMessage(module, LogLevel.Error, String.Format("Could not open file: {0}", filename));
                    }
                    else
                    {
                        // The binder limits which types the formatter may bind; anything else
                        // throws SerializationException, which the catch below logs.
                        var formatter = new BinaryFormatter { Binder = new AlignmentTableBinder() };
                        table = formatter.Deserialize(data) as Dictionary<string, object>;

                        if (table == null)
                        {
                            LogMessage(module, LogLevel.Error, String.Format("Unable to deserialize alignment data for file: {0}", filename));
                        }
                    }
                }
                catch (Exception e)
                {
                    LogMessage(module, LogLevel.Error, String.Format("( File, {0}, in file system, {1}  ) {2}", filename, fileSystemType, e.Message));
                }
            }

            return table;
        }

        /// <summary>
        /// Needs ALIGNMENT_ID and TABLE_ID keys; a missing key or wrong type throws and is logged.
        /// Descriptive fields are cached before the header version decides whether the table is
        /// written now.
        /// </summary>
        public void LoadAlignmentFromTable(CommonModule module, string filename, Dictionary<string, object> table)
        {
            if (module.GetBooleanValue("DisableLoadCal", false) == false)
            {
                try
                {
                    if (table == null)
                    {
                        LogMessage(module, LogLevel.Error,
                            String.Format("Get alignment data failed: {0}", filename));

                        return;
                    }

                    if (table != null)
                    {
                        var currentAlignmentID = (int)(table[ALIGNMENT_ID]);
                        var currentTableID = new TableID((string)(table[TABLE_ID]));

                        CacheAlignmentFields(currentAlignmentID, currentTableID, table);

                        // Version 1 tables are written immediately, with a warning if the id also
                        // has a version 2 map; version 2 tables are not written here, only checked
                        // for a map, since LoadAlignment picks one of them per requested value;
                        // any other version is rejected.
                        switch (currentTableID.HeaderVersion)
                        {
                            case 1:
                                if ((mMappedAlignments != null) && mMappedAlignments.ContainsKey(currentAlignmentID))
                                {
                                    LogMessage(module, LogLevel.Warn, String.Format("Unsupported header version, {0}, for alignment id, {1}, in file, {2}.", currentTableID.HeaderVersion, currentAlignmentID, filename));
                                }
                                WriteData(module, table);
                                break;
                            case 2:
                                if ((mMappedAlignments != null) && !mMappedAlignments.ContainsKey(currentAlignmentID))
                                {
                                    LogMessage(module, LogLevel.Error, String.Format("Unsupported header version, {0}, for alignment id, {1}, in file, {2}.", currentTableID.HeaderVersion, currentAlignmentID, filename));
                                }
                                break;
                            default:
                                LogMessage(module, LogLevel.Error, String.Format("Unsupported header version, {0}, for alignment id, {1}, in file, {2}.", currentTableID.HeaderVersion, currentAlignmentID, filename));
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    LogMessage(module, LogLevel.Error, String.Format("Load alignment failed for file: {0}.  Error: {1}", filename, e.Message));
                }
            }
        }

        /// <summary>
        /// Caches TableID, date, temperature and name, plus AlignmentVersion for header version 2,
        /// but only for ids without a version 2 map. Keys are copied in list order, so if
        /// Temperature is missing the exception leaves TableID and AlignmentDate cached and the
        /// name not.
        /// </summary>
        protected virtual void CacheAlignmentFields(int currentAlignmentID, TableID currentTableID, Dictionary<string, object> table)
        {
            try
            {
                var cachedFields = new List<string>() { TABLE_ID, ALIGNMENT_DATE, TEMPERATURE, ALIGNMENT_NAME };

                if (currentTableID.HeaderVersion == 2)
                {
                    cachedFields.Add(ALIGNMENT_VERSION);
                }

                foreach (var key in cachedFields)
                {
                    var fieldPairs = new KeyValuePair<string, object>(key, table[key]);
                    if ((mMappedAlignments == null) || !mMappedAlignments.ContainsKey(currentAlignmentID))
                    {
                        if (!mAlignmentCachedFields.ContainsKey(currentAlignmentID))
                        {
                            mAlignmentCachedFields.Add(currentAlignmentID, new Dictionary<string, object>());
                        }
                        mAlignmentCachedFields[currentAlignmentID][fieldPairs.Key] = fieldPairs.Value;
                    }
                }
            }
            catch (Exception e)
            {
                LogMessage(null, LogLevel.Error, String.Format("Error caching alignment fields: {0}", e.Message));
            }
        }

        /// <summary>
        /// Returns null when the id or the field was never cached.
        /// </summary>
        public object GetValue(CommonModule module, int alignmentID, string fieldName)
        {
            object value = null;
            if (mAlignmentCachedFields.ContainsKey(alignmentID) && mAlignmentCachedFields[alignmentID].ContainsKey(fieldName))
            {
                value = mAlignmentCachedFields[alignmentID][fieldName];
            }

            return value;
        }

        /// <summary>
        /// Picks the version 2 file whose DataID best fits requestedValue, packs and writes it, and
        /// returns the DataID selected; NaN is returned when loading is disabled, the id has no
        /// map, an exception occurs, or no value has ever matched.
        /// </summary>
        public double LoadAlignment(CommonModule module, int alignmentID, double requestedValue)
        {
            var alignmentValue = double.NaN;

            if (module.GetBooleanValue("DisableLoadCal", false) == false)
            {
                try
                {
                    if (mMappedAlignments.ContainsKey(alignmentID))
                    {
                        var filename = mMappedAlignments[alignmentID].GetFilenameToLoad(module, requestedValue);

                        if (string.IsNullOrEmpty(filename) == false)
                        {
                            Dictionary<string, object> table = Deserialize(module, filename, FileSystemType.ModuleFileSystem);

                            if (table == null)
                            {
                                LogMessage(module, LogLevel.Error,
                                    String.Format("Get alignment data failed for file: {0}", filename));
                            }
                            else
                            {
                                WriteData(module, table);
                            }
                        }

                        // GetFilenameToLoad updates mCurrentValue only on a match, so after a
                        // failed match this returns the previously selected value, and a failed
                        // write does not change it.
                        alignmentValue = mMappedAlignments[alignmentID].mCurrentValue;
                    }
                    else
                    {
                        LogMessage(module, LogLevel.Error,
                            String.Format("Load alignment failed for module: {0}.  Error: {1}", module.ModuleName,
                                "Header version 2 alignment files are missing."));
                    }
                }
                catch (Exception e)
                {
                    LogMessage(module, LogLevel.Error,
                        String.Format("Load alignment failed for module: {0}.  Error: {1}", module.ModuleName,
                            e.Message));
                }

            }
            return alignmentValue;
        }

        /// <summary>
        /// Indexer reads throw KeyNotFoundException for unknown ids, so callers test ContainsKey
        /// first.
        /// </summary>
        protected class MappedAlignments
        {
            private readonly Dictionary<int, MappedAlignment> mMappedAlignments;

            public MappedAlignments()
            {
                mMappedAlignments = new Dictionary<int, MappedAlignment>();
            }

            public MappedAlignment this[int index]
            {
                get { return mMappedAlignments[index]; }
                set { mMappedAlignments[index] = value; }
            }

            internal bool ContainsKey(int currentAlignmentID)
            {
                return mMappedAlignments.ContainsKey(currentAlignmentID);
            }

            /// <summary>
            /// Builds the map for an id at once by scanning the catalog; adding an id already
            /// present throws from Dictionary.Add.
            /// </summary>
            public void Add(CommonModule module, int alignmentID)
            {
                mMappedAlignments.Add(alignmentID, new MappedAlignment(module, alignmentID));
            }

            public class MappedAlignment
            {
                private const int HEADER_VERSION_2 = 2;
                private const string ERROR_PREFIX = "Alignment id = {0} - {1}.";
                /// <summary>
                /// DataID chosen by the last successful GetFilenameToLoad, NaN until then.
                /// </summary>
                public double mCurrentValue;
                /// <summary>
                /// DataID to file name, holding only DataIDs found in exactly one scanned file.
                /// </summary>
                public Dictionary<double, string> mMap;
                private readonly int mAlignmentID;

                /// <summary>
                /// Deserializes every .cal file in the catalog and keeps those with this alignment
                /// id and header version 2. A DataID seen twice is removed and remembered: if files
                /// A, B and C share 2.5, A is added, B removes it, C is only logged, and none can
                /// be selected.
                /// </summary>
                public MappedAlignment(CommonModule module, int alignmentID)
                {
                    try
                    {
                        mAlignmentID = alignmentID;
                        mCurrentValue = Double.NaN;
                        mMap = new Dictionary<double, string>();

                        var duplicateEntries = new HashSet<double>();

                        foreach (IDirectoryItem item in module.FileSystem.Catalog)
                        {
                            if (item.Name.ToLower().Contains(ALIGNMENT_FILE_EXTENSION))
                            {
                                var table = Deserialize(module, item.Name, FileSystemType.ModuleFileSystem);
                                if (table != null)
                                {
                                    int currentAlignmentID = (int)(table[ALIGNMENT_ID]);
                                    var currentTableID = new TableID((string)(table[TABLE_ID]));
                                    if ((currentAlignmentID == mAlignmentID) && (currentTableID.HeaderVersion == HEADER_VERSION_2))
                                    {
                                        // DataID must be a boxed float; any other type throws
                                        // InvalidCastException, which ends the scan in the catch
                                        // below with the entries mapped so far kept.
                                        var dataID = Convert.ToDouble((float) table[DATA_ID]);
                                        if (mMap.ContainsKey(dataID) || duplicateEntries.Contains(dataID))
                                        {                                            
                                            if (mMap.ContainsKey(dataID))
                                            {
                                                mMap.Remove(dataID);
                                            }

                                            if (!duplicateEntries.Contains(dataID))
                                            {
                                                duplicateEntries.Add(dataID);
                                            }

                                            var error = String.Format("Duplicate dataID, {0}, in file, {1}.", dataID, item.Name);
                                            error = String.Format(ERROR_PREFIX, mAlignmentID, error);
                                            LogMessage(module, LogLevel.Error, error);
                                        }
                                        else
                                        {
                                            mMap.Add(dataID, item.Name);    
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)

                    {
                        var error = String.Format("Could not map alignments.  Exception: {0}.", ex.Message);
                        error = String.Format(ERROR_PREFIX, mAlignmentID, error);

                        LogMessage(module, LogLevel.Error, error);
                    }
                }

                /// <summary>
                /// Selects the smallest DataID not below requestedValue: with keys 1.0, 2.5 and
                /// 5.0, a request of 2.0 picks 2.5, 5.0 picks 5.0, and 6.0 matches nothing, logs an
                /// error and returns an empty string. An empty map returns an empty string without
                /// logging.
                /// </summary>
                public string GetFilenameToLoad(CommonModule module, double requestedValue)
                {
                    var filename = "";
                    try
                    {
                        var matchedKey = Double.NaN;

                        if (mMap.Count > 0)
                        {
                            foreach (var key in mMap.Keys)
                            {
                                if (key >= requestedValue)
                                {
                                    if (double.IsNaN(matchedKey) || (key < matchedKey))
                                    {
                                        matchedKey = key;
                                    }
                                }
                            }

                            // matchedKey stays NaN when no key qualifies, and this lookup then
                            // fails unless some DataID is itself NaN, sending control to the error
                            // branch.
                            if (mMap.ContainsKey(matchedKey))
                            {
                                mCurrentValue = matchedKey;
                                filename = mMap[matchedKey];
                            }
                            else
                            {
                                var error = String.Format(CultureInfo.InvariantCulture, "Could not match requested value, {0}, to a calibration file", requestedValue);
                                error = String.Format(ERROR_PREFIX, mAlignmentID, error);

                                LogMessage(module, LogLevel.Error, error);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        var error = String.Format("Get alignment filename to load failed for module: {0}.  Exception: {1}", module.ModuleName, e.Message);
                        error = String.Format(ERROR_PREFIX, mAlignmentID, error);

                        LogMessage(module, LogLevel.Error, error);
  
                    }
                    return filename;
                }
            }
        }
        #endregion

        /// <summary>
        /// Restricts BinaryFormatter to plain data: primitives, enums, string, object, decimal,
        /// DateTime, TimeSpan, arrays of allowed types and the listed generic collection types with
        /// allowed arguments.
        /// </summary>
        private sealed class AlignmentTableBinder : SerializationBinder
        {
            /// <summary>
            /// Generic definitions compared by full name; the comparer types are included because
            /// serialized Dictionary data carries its equality comparer.
            /// </summary>
            private static readonly HashSet<string> AllowedGenericTypes = new HashSet<string>
            {
                "System.Collections.Generic.Dictionary`2",
                "System.Collections.Generic.KeyValuePair`2",
                "System.Collections.Generic.GenericEqualityComparer`1",
                "System.Collections.Generic.ObjectEqualityComparer`1"
            };

            /// <summary>
            /// Resolves the assembly-qualified name through Type.GetType; an unresolved or
            /// disallowed type throws, which aborts Deserialize and is logged there.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));

                if ((type == null) || !IsAllowed(type))
                {
                    throw new SerializationException(String.Format("Type not permitted in alignment data: {0}", typeName));
                }

                return type;
            }

            /// <summary>
            /// Recursive: int[][] passes through two array levels down to int, and
            /// Dictionary&lt;string, object&gt; passes because its definition is listed and both
            /// arguments are allowed.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }

                if (type.IsPrimitive || type.IsEnum || (type == typeof(string)) || (type == typeof(object)) ||
                    (type == typeof(decimal)) || (type == typeof(DateTime)) || (type == typeof(TimeSpan)))
                {
                    return true;
                }

                if (type.IsGenericType && AllowedGenericTypes.Contains(type.GetGenericTypeDefinition().FullName))
                {
                    return type.GetGenericArguments().All(IsAllowed);
                }

                return false;
            }
        }

        /// <summary>
        /// Writes to the root logger with an error or plain prefix when that level is enabled;
        /// errors with a module are also added to its error log regardless of the logger level.
        /// </summary>
        protected static void LogMessage(CommonModule module, LogLevel level, string message)
        {
            ILogger logger = LogManager.RootLogger;
            if (logger.IsLoggingEnabledFor(level))
            {
                string prefix = (level == LogLevel.Error) ? "Alignment error: " : "Alignment: ";
                logger.LogAppend(new LoggingEvent(level, prefix + message));
            }
            if (module != null && level == LogLevel.Error)
            {
                module.ErrorLog.AddInternalError(message);
            }
        }

        /// <summary>
        /// Writes 1 to clear the bit, then reads it back and logs an error if it is not 0.
        /// </summary>
        protected virtual void ClearError(CommonModule module)
        {
            if (mErrorBitField != null)
            {
                LogMessage(null, LogLevel.Debug, "Clearing the blaze error bit.");
                mErrorBitField.Write(1);

                if (mErrorBitField.Read() != 0)
                {
                    LogMessage(module, LogLevel.Error, "Failed to clear blaze error bit.");
                }
            }
            else
            {
                LogMessage(null, LogLevel.Debug, "Blaze error bit field is null.");    
            }
        }

        /// <summary>
        /// Pads the stream with zero bytes to a multiple of 4, counting its whole length: 13 bytes
        /// become 16, while an empty stream stays empty.
        /// </summary>
        private static void AlignBufferToWordBoundary(MemoryStream binary)
        {
            var numBytes = binary.ToArray().Length;
            if (numBytes > 0)
            {
                while ((numBytes%NUM_BYTES_PER_WORD) != 0)
                {
                    binary.WriteByte(0);
                    numBytes++;
                }
            }
        }

        /// <summary>
        /// Opens read-only and lets other readers share the file.
        /// </summary>
        private static Stream OpenDataWindowsFileSystem(string filename)
        {
            return new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// Uses the first entry of FileSystems when that collection exists, else FileSystem; a null
        /// file system yields an empty stream, which the formatter then fails to read.
        /// </summary>
        private static Stream OpenDataModuleFileSystem(CommonModule commonModule, string filename)
        {
            IFileSystem fileSystem = (commonModule.FileSystems == null) ? commonModule.FileSystem : commonModule.FileSystems[0];

            if (fileSystem == null)
            {
                return new MemoryStream();
            }

            var stream = new MemoryStream(fileSystem.Read(filename));

            return stream;
        }

        /// <summary>
        /// Returns null for an unrecognized type, which Deserialize reports as a file that could
        /// not be opened.
        /// </summary>
        private static Stream OpenData(CommonModule module, string filename, FileSystemType fileSystemType)
        {
            Stream stream = null;

            switch (fileSystemType)
            {
                case FileSystemType.WindowsFileSystem:
                    stream = OpenDataWindowsFileSystem(filename);
                    break;
                case FileSystemType.ModuleFileSystem:
                    stream = OpenDataModuleFileSystem(module, filename);
                    break;
                default:
                    LogMessage(module, LogLevel.Error, String.Format("Unrecognized file system: {0}", fileSystemType));
                    break;
            }

            return stream;
        }

        /// <summary>
        /// Appends entries at the given width and then pads to a word boundary; a null array or one
        /// whose length differs from specifiedDataLength writes nothing, not even padding.
        /// </summary>
        private static void ReadDataEntries(MemoryStream binary, int[] entries, int numBitsPerEntry ,int specifiedDataLength)
        {
            //Check the data array.
            if (entries == null)
            {
                LogMessage(null, LogLevel.Error, "Entries array is empty.");
                return;
            }

            if (entries.Length != specifiedDataLength)
            {
                LogMessage(null, LogLevel.Error, "Length of entries array does not equal the number of entries specified.");
                return;
            }

            switch (numBitsPerEntry)
            {
                case 32:
                    foreach (var entry in entries)
                    {
                        binary.Write(BitConverter.GetBytes(entry), 0, 4);
                    }
                    break;
                // The 16-bit case keeps the low 16 bits of each entry; the 8-bit case keeps the
                // first byte of BitConverter's output.
                case 16:
                    foreach (var entry in entries)
                    {
                        binary.Write(BitConverter.GetBytes((UInt16)(entry)), 0, 2);
                    }
                    break;
                case 8:
                    foreach (var entry in entries)
                    {
                        binary.WriteByte(BitConverter.GetBytes(entry)[0]);
                    }
                    break;
                case 1:
                case 2:
                case 4:
                    // This works out to 8 divided by the bit width, the number of entries per
                    // byte: 8 for 1 bit, 4 for 2, 2 for 4.
                    var numEntriesPerWord = NUM_BITS_PER_WORD/numBitsPerEntry/NUM_BYTES_PER_WORD;
                    if (numEntriesPerWord > 1)
                    {
                        var j = 0;
                        while (j < entries.Length)
                        {
                            byte dataToWrite = 0;
                            // Entry i of a group goes to bit offset bits*i: with 4-bit entries
                            // 0x3, 0xA and 0x5, the first byte is 0xA3, the second 0x05 since the
                            // last group is short, and two padding bytes follow.
                            for (var i = 0; (i < numEntriesPerWord) && ((j + i) < entries.Length); i++)
                            {
                                var entryBytes = BitConverter.GetBytes(entries[j + i] << (numBitsPerEntry*i))[0];
                                dataToWrite = (byte) (dataToWrite | entryBytes);
                            }
                            binary.WriteByte(dataToWrite);
                            j += numEntriesPerWord;
                        }
                    }
                    break;
                default:
                    LogMessage(null, LogLevel.Error, "Unsupported number of bits per entry, " + numBitsPerEntry);
                    break;
            }

            AlignBufferToWordBoundary(binary);
        }

        /// <summary>
        /// Writes start and step as floats, a header word, then the packed entries. The header word
        /// puts 32/bits in its top four bits above the entry count: 16-bit entries and length 100
        /// give 0x20000064. A bits value of 0 throws DivideByZeroException, caught in ReadData.
        /// </summary>
        private static void ReadData1D(IDictionary<string, object> table, MemoryStream binary, TableID tableID)
        {
            int length = (int)table[DATA_LENGTH];
            var alignmentName = (string)table[ALIGNMENT_NAME];

            // A non-positive length writes nothing, yet ReadData still returns the table's id, so
            // an empty block is allocated and no Update follows.
            if (length > 0)
            {
                binary.Write(BitConverter.GetBytes((float)(table[DATA_START_ENTRY])), 0, NUM_BYTES_PER_WORD);
                binary.Write(BitConverter.GetBytes((float)(table[DATA_STEP_SIZE])), 0, NUM_BYTES_PER_WORD);
                var tableDataLength = (NUM_BITS_PER_WORD / tableID.BitsPerEntry) << 28 | length;
                binary.Write(BitConverter.GetBytes(tableDataLength), 0, NUM_BYTES_PER_WORD);
                var entries = table[DATA] as int[];
                ReadDataEntries(binary, entries, tableID.BitsPerEntry, length);
            }
            else
            {
                LogMessage(null, LogLevel.Error, String.Format("There are no entries in alignment name, {0}", alignmentName));
            }
        }

        /// <summary>
        /// Writes StartX and StepX as floats and NumberX as a plain count, then every row's start,
        /// every row's step, every row's header word built as in ReadData1D, and finally each row's
        /// entries, each padded to a word boundary.
        /// </summary>
        private static void ReadData2D(IDictionary<string, object> table, MemoryStream binary, TableID tableID)
        {
            int lengthX = (int)table[DATA_X_LENGTH];
            var alignmentName = (string) table[ALIGNMENT_NAME];

            if (lengthX > 0)
            {
                var startEntriesY = table[DATA_Y_START_ENTRY] as float[];
                var stepSizeEntriesY = table[DATA_Y_STEP_SIZE] as float[];
                var lengthEntriesY = table[DATA_Y_LENGTH] as int[];
                var entries = table[DATA] as int[][];

                if ((startEntriesY == null) || (stepSizeEntriesY == null) || (lengthEntriesY == null) || (entries == null))
                {
                    LogMessage(null, LogLevel.Error, String.Format("One or more alignment data sets are null for alignment name: {0}", alignmentName));
                    return;
                }

                // All four per-row arrays must have exactly lengthX elements, or nothing at all is
                // written for the table.
                if ((lengthX != startEntriesY.Length) || (lengthX != stepSizeEntriesY.Length) || (lengthX != lengthEntriesY.Length) || (lengthX != entries.Length))
                {
                    LogMessage(null, LogLevel.Error, String.Format("One or more alignment data set lengths do not match for alignment name: {0}", alignmentName));
                    return;
                }

                binary.Write(BitConverter.GetBytes((float)(table[DATA_X_START_ENTRY])), 0, NUM_BYTES_PER_WORD);
                binary.Write(BitConverter.GetBytes((float)(table[DATA_X_STEP_SIZE])), 0, NUM_BYTES_PER_WORD);
                binary.Write(BitConverter.GetBytes(lengthX), 0, NUM_BYTES_PER_WORD);

                foreach (var value in startEntriesY)
                {
                    binary.Write(BitConverter.GetBytes(value), 0, NUM_BYTES_PER_WORD);
                }

                foreach (var value in stepSizeEntriesY)
                {
                    binary.Write(BitConverter.GetBytes(value), 0, NUM_BYTES_PER_WORD);
                }

                foreach (var value in lengthEntriesY)
                {
                    var tableDataLength = ((NUM_BITS_PER_WORD / tableID.BitsPerEntry) << 28 | value);
                    binary.Write(BitConverter.GetBytes(tableDataLength), 0, NUM_BYTES_PER_WORD);
                }

                for (var i = 0; i < entries.Length; i++)
                {
                    var entriesInRow = entries[i];
                    var length = lengthEntriesY[i];
                    // A row whose array length differs from its NumberY value is skipped inside
                    // ReadDataEntries, while its start, step and header words stay in the output.
                    ReadDataEntries(binary, entriesInRow, tableID.BitsPerEntry, length);
                }
            }
            else
            {
                LogMessage(null, LogLevel.Error, String.Format("There are no entries in alignment name, {0}", alignmentName));
            }
        }

        /// <summary>
        /// Returns the table's alignment id after packing it into binary, or INVALID_ALIGNMENT_ID
        /// when the key fields are missing, the dimension is not 1 or 2, or packing throws; bytes
        /// written before an exception stay in the stream but are not sent.
        /// </summary>
        private static int ReadData(IDictionary<string, object> table, MemoryStream binary)
        {
            int id;

            if ((table == null) || !table.ContainsKey(TABLE_ID) || !table.ContainsKey(ALIGNMENT_ID))
            {
                id = INVALID_ALIGNMENT_ID;
                LogMessage(null, LogLevel.Warn, String.Format("Empty alignment table or missing fields {0} or {1}.", TABLE_ID, ALIGNMENT_ID));
            }
            else
            {
                var currentTableID = new TableID((string) table[TABLE_ID]);

                if (table.ToArray().Length > 1)
                {
                    try
                    {
                        id = (int) table[ALIGNMENT_ID];

                        switch (currentTableID.DataDimension)
                        {
                            case 1:
                                ReadData1D(table, binary, currentTableID);
                                break;
                            case 2:
                                ReadData2D(table, binary, currentTableID);
                                break;
                            default:
                                id = INVALID_ALIGNMENT_ID;
                                LogMessage(null, LogLevel.Error, String.Format("Unsupported data dimension, {0}", currentTableID.DataDimension));
                                break;
                        }
                    }
                    catch (Exception e1)
                    {
                        id = INVALID_ALIGNMENT_ID;
                        LogMessage(null, LogLevel.Error, String.Format("Could not invoke method to read data: {0}", e1.Message));
                    }
                }
                else
                {
                    id = INVALID_ALIGNMENT_ID;
                    LogMessage(null, LogLevel.Debug, String.Format("Empty alignment table."));
                }
            }

            return id;
        }
    }
}
