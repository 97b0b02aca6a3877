/*
 * Shared support for spec migration. SpecMigration_Helper holds file, folder, log-column and
 * mapping-token names, and helpers that normalise nominal-diameter text and create per-migration
 * working folders. PropertyEvaluator, PropertyObjectRef and MigrationFunction plug into the PnPQry
 * expression classes, so mapping expressions can read columns of a CSV row and apply the
 * NOTNILLNUMBER, IFNILLNUMBER and IFEQUALSTHENELSE functions. In these node classes, prepareSExpr
 * must run before executeSExpr, because it stores the column name or function kind that execution
 * uses; executeSExpr receives the row's CsvReader as its argument. FileMigrationStatus records one
 * file's part counts, paths and time, and derives its status, percentage and date strings from
 * them.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects.Expression;
using Autodesk.ZenlaTro.PnP3dContentMigration;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public class SpecMigration_Helper
    {
        /// <summary>
        /// Shared names for migration files, folders, log columns and mapping tokens. They are
        /// public static fields, so any caller can change them for the whole process.
        /// </summary>
        public static string CSVFileExtention = ".csv";
        public static string TSVFileExtention = ".txt";
        public static string LogFileName = "Migration_Log.txt";
        public static string BranchTableFileName = "BranchTable.txt";
        public static string BranchTokensTableFileName = "BranchTokensTable.txt";

        public static string TemporaryFolderName = "SpecMigration"; // inside the temp folder
        public static string DataTablesFolderName = "DataTables";
        public static string MiscTablesFolderName = "MiscTables";
        public static string MigrationOverallLogFile = "MIGRATION-LOG.txt";
        public static string ErrorLogFileExtention = "-log.txt";

        public static string ErrorType_Error = "ERROR";
        public static string ErrorType_Success = "SUCCESS";

        public static string LogFileHeader_FileName = "FileName";
        public static string LogFileHeader_FileType = "FileType";
        public static string LogFileHeader_FolderName = "FolderName";
        public static string LogFileHeader_Status = "Status";
        public static string LogFileHeader_TableName = "TableName";

        public static string P3D_Prop_ClassName = "CLASS_NAME_DEF";
        public static string P3D_Prop_BTMainSize = "MAIN_SIZE_DEF";
        public static string P3D_Prop_BTBranchSize = "BRANCH_SIZE_DEF";
        public static string P3D_Prop_BTToken = "TOKEN_DEF";
        public static string P3D_Port_Prefix = "S"; // Port3d, Port2d

        public static string MAPPING_DELIMITER_OR = "[or]"; // Used to parse "OR" mappings
        public static string MAPPING_DELIMITER_NUMBER = "[#]"; // Used to identify Value is a Number
        public static string MAPPING_DELIMITER_ISO = "[**]";
        /// <summary>
        /// A verbatim string holding a single double-quote character.
        /// </summary>
        public static string MAPPING_HARDCODED_VALUE = @"""";

        /// <summary>
        /// Normalises nominal-diameter text to a plain number string. "150mm" gives "150" and
        /// "DN100" gives "100". "mm" is checked first, so "DN150mm" gives "DN150". Fractions become
        /// decimals: "3/4" gives "0.75" and "1+1/2" gives "1.5". Null or empty input gives an empty
        /// string.
        /// </summary>
        public static string ConvertNominaDiameter(string PropertyValue)
        {
            string PropValue = string.Empty;

            //Check for this here
            if (string.IsNullOrEmpty(PropertyValue))
            {
                return PropValue;
            }

            // If it has the mm then remove it
            if (PropertyValue.Contains("mm"))
            {
                // Every occurrence of "mm" is removed, not just a trailing one.
                PropValue = PropertyValue.Replace("mm", "");
            }

            // NEED to check as some datatables have DN appended to the value - CECSteelDataTable
            else if (PropertyValue.Contains("DN"))
            {
                PropValue = PropertyValue.Replace("DN", "");
            }

            // Else if it is a fraction - convert it back into decimal - Crane Datatable
            else
            {
                // The only separators handled are "+" between the whole part and the fraction, and
                // "/" inside the fraction.
                string[] PlusSeperated = new string[] { "+" };
                string[] Seperated = new string[] { "/" };
                string[] PlusValues = PropertyValue.Split(PlusSeperated, StringSplitOptions.None);

                // No + present
                if (PlusValues.GetLength(0) == 1)
                {
                    string[] Values = PlusValues[0].Split(Seperated, StringSplitOptions.None);

                    // No "/" present
                    if (Values.GetLength(0) == 1)
                    {
                        // Text with neither "+" nor "/" comes back unchanged and is not checked as
                        // a number, so "abc" returns "abc".
                        PropValue = PlusValues[0];
                        return PropValue;
                    }

                    // Perform the conversion on the Fraction to turn it into a decimal value
                    double Number1, Number2, Result;

                    // Parsing uses the current culture, but the result is always written with the
                    // invariant culture. A part that fails to parse makes the method return an
                    // empty string.
                    if (!double.TryParse(Values[0], out Number1))
                    {
                        return PropValue;
                    }

                    if (!double.TryParse(Values[1], out Number2))
                    {
                        return PropValue;
                    }

                    // Only the first two "/" parts are used, so "1/2/4" is treated as 1/2 = 0.5.
                    Result = Number1 / Number2;
                    PropValue = Result.ToString(CultureInfo.InvariantCulture);
                }

                else
                {
                    double Number1;
                    if (!double.TryParse(PlusValues[0], out Number1))
                    {
                        return PropValue;
                    }

                    // Only the part after the first "+" is used; any further "+" parts are
                    // ignored.
                    string[] Values = PlusValues[1].Split(Seperated, StringSplitOptions.None);
                    double NumberFrac = 0.0;

                    // A "+" part with no "/" keeps just the whole number, so "2+1" gives "2".
                    if (Values.GetLength(0) == 1)
                    {
                        PropValue = PlusValues[0];
                        return PropValue;
                    }

                    // Perform the conversion on the Fraction to turn it into a decimal value
                    double Number2, Number3;

                    if (!double.TryParse(Values[0], out Number2))
                    {
                        return PropValue;
                    }

                    if (!double.TryParse(Values[1], out Number3))
                    {
                        return PropValue;
                    }

                    NumberFrac = Number2 / Number3;
                    // For example "1+1/2" gives 1 + 0.5 = 1.5, written as "1.5".
                    double Result = Number1 + NumberFrac;

                    PropValue = Result.ToString(CultureInfo.InvariantCulture);
                }
            }

            return PropValue;
        }

        /// <summary>
        /// Passes the property name and value to the supplied mapping object and returns its
        /// result.
        /// </summary>
        public static string ConvertRepresentation(string PropertyName, string PropertyValue, ref PnP3dEXTToP3dUtilityMapping UtilityMapping)
        {
            return UtilityMapping.ConvertRepresentation(PropertyName, PropertyValue);
        }

        public static bool RequiresRepresentationChange(string PropertyName, ref PnP3dEXTToP3dUtilityMapping UtilityMapping)
        {
            return UtilityMapping.RequiresRepresentationChange(PropertyName);
        }

        /// <summary>
        /// Base folder for migration work inside the user's temp path. It is not created here.
        /// </summary>
        public static string GetTempDirectory()
        {
            return Path.Combine(Path.GetTempPath(), TemporaryFolderName);
        }

        /// <summary>
        /// Creates the folder if it is missing and returns the same path either way, so callers can
        /// write into it at once.
        /// </summary>
        public static string GetDataTablesDirectory(string BaseFolderPath)
        {
            // Each migration would get a folder as we are running it on a separate thread. Data tables contain
            // component data
            string TempDirectory = Path.Combine(BaseFolderPath, DataTablesFolderName);

            if (!Directory.Exists(TempDirectory))
            {
                Directory.CreateDirectory(TempDirectory);
            }

            return TempDirectory;
        }

        public static string GetMiscTablesDirectory(string BaseFolderPath)
        {
            // Each migration would get a folder as we are running it on a separate thread. Misc tables contain
            // branch and token table, class files, etc
            string TempDirectory = Path.Combine(BaseFolderPath, MiscTablesFolderName);

            if (!Directory.Exists(TempDirectory))
            {
                Directory.CreateDirectory(TempDirectory);
            }

            return TempDirectory;
        }

        /// <summary>
        /// Points at the log inside the temp folder; neither the file nor the folder is created
        /// here.
        /// </summary>
        public static string GetCSVConversionLogFilePath()
        {
            return Path.Combine(GetTempDirectory(), LogFileName);
        }
    }

    /// <summary>
    /// Wraps the CsvReader given at construction. PropertyEvaluator passes this same context object
    /// to every node it creates.
    /// </summary>
    public class PropertyEvaluatorContext
    {
        private CsvReader m_reader;
        public PropertyEvaluatorContext(CsvReader reader)
        {
            m_reader = reader;
        }
    }

    /// <summary>
    /// Factory for the expression parser's node types: column references become PropertyObjectRef
    /// and function calls become MigrationFunction.
    /// </summary>
    public class PropertyEvaluator : PnPQryProduction
    {
        private PropertyEvaluatorContext m_ctx;
        public PropertyEvaluator(PropertyEvaluatorContext ctx)
        {
            m_ctx = ctx;
        }

        public override PnPQryObjectRef makeObjectRef()
        {
            return new PropertyObjectRef(m_ctx);
        }

        public override PnPQryFunction makeFunction()
        {
            return new MigrationFunction(m_ctx);
        }
    }

    public class PropertyObjectRef : PnPQryObjectRef
    {
        private PropertyEvaluatorContext m_ctx;
        private string m_colname;

        public PropertyObjectRef(PropertyEvaluatorContext ctx)
        {
            m_ctx = ctx;
        }

        public PropertyObjectRef(PropertyObjectRef other)
        {
            CopyFrom(other);
        }

        private void CopyFrom(PropertyObjectRef other)
        {
        }

        public override object Clone()
        {
            PropertyObjectRef o = new PropertyObjectRef(this);
            return o;
        }

        /// <summary>
        /// Stores the referenced name as the CSV column to read, and reports the node's type as
        /// Double.
        /// </summary>
        public override void prepareSExpr(ref Type type, object arg2)
        {
            m_colname = Name.Name.Body;
            type = typeof(System.Double);
        }

        public override void prepareBExpr(object o)
        {
            base.prepareBExpr(o);
        }

        /// <summary>
        /// Reads the stored column from the CsvReader passed as the argument and returns its raw
        /// text. An empty cell becomes "0", so MigrationFunction's nil test treats a blank column
        /// the same as zero.
        /// </summary>
        public override object executeSExpr(object o)
        {
            CsvReader r = o as CsvReader;
            string sv = r[m_colname];

            if(string.IsNullOrEmpty(sv))
            {
                sv = 0.ToString();
            }

            return sv;
        }

        public override bool executeBExpr(object o)
        {
            return base.executeBExpr(o);
        }
    }

    internal class MigrationFunction : PnPQryFunction
    {
        private PropertyEvaluatorContext m_ctx;
        /// <summary>
        /// Defaults to NOTNILLNUMBER until prepareSExpr reads the actual function name.
        /// </summary>
        private FunctionType m_fname = FunctionType.eNOTNILLNUMBER;

        public MigrationFunction(PropertyEvaluatorContext ctx)
        {
            m_ctx = ctx;
        }

        public MigrationFunction(MigrationFunction other)
        {
            CopyFrom(other);
        }

        private void CopyFrom(MigrationFunction other)
        {
            m_ctx = other.m_ctx;
            m_fname = other.m_fname;
        }

        public override Object Clone()
        {
            MigrationFunction o = new MigrationFunction(this);
            return o;
        }

        /// <summary>
        /// Matches the function name without regard to case and checks how many arguments it has:
        /// NOTNILLNUMBER needs at least 1, IFNILLNUMBER exactly 3 and IFEQUALSTHENELSE exactly 4.
        /// Any other name throws eUnknownFunctionName. Each argument is then prepared too, so
        /// column references inside the call learn their column names.
        /// </summary>
        public override void prepareSExpr(ref Type type, object p2)
        {
            // check the function identifier
            int argCount = 0;
            if (null != ArgumentList)
            {
                argCount = ArgumentList.Count;
            }

            string name = Qualifier.Name.Body.ToUpper();
            if (name == "NOTNILLNUMBER")
            {
                m_fname = FunctionType.eNOTNILLNUMBER;
                if (argCount < 1)
                {
                    throw new PnPExpressionException(EQryError.eWrongNumberOfArgs);
                }
            }
            else if (name == "IFNILLNUMBER")
            {
                m_fname = FunctionType.eIFNILLNUMBER;
                if (argCount != 3)
                {
                    throw new PnPExpressionException(EQryError.eWrongNumberOfArgs);
                }
            }
            else if (name == "IFEQUALSTHENELSE")
            {
                m_fname = FunctionType.eIFEQUALSTHENELSE;
                if (argCount != 4)
                {
                    throw new PnPExpressionException(EQryError.eWrongNumberOfArgs);
                }
            }
            else
            {
                throw new PnPExpressionException(EQryError.eUnknownFunctionName);
            }

            for (int i = 0; i < argCount; i++)
            {
                PnPQryNode n = ArgumentList[i] as PnPQryNode;
                if (null == n)
                {
                    // An argument that is not a PnPQryNode cannot be prepared or run, so
                    // preparation stops here.
                    throw new System.Exception();
                }
                Type t = null;
                n.prepareSExpr(ref t, p2);
            }
        }

        public override object executeSExpr(object o)
        {
            // DBNull is returned if the function kind matches no case.
            object retVal = System.DBNull.Value;
            switch (m_fname)
            {
                case FunctionType.eNOTNILLNUMBER:
                    {
                        // Returns the first argument that is not nil, without evaluating the rest.
                        // For NOTNILLNUMBER(A, B, C) with A blank ("0") and B "12", the result is
                        // "12" and C is never read. If all arguments are nil, the last value
                        // evaluated is returned.
                        foreach (PnPQryNode n in ArgumentList)
                        {
                            retVal = ExecuteArg(n, o);
                            if (!IsNillNumber(retVal))
                            {
                                break;
                            }
                        }
                    }
                    break;

                case FunctionType.eIFNILLNUMBER:
                    {
                        // IFNILLNUMBER(x, a, b) returns a when x is nil and b otherwise. Only the
                        // chosen branch is evaluated.
                        PnPQryNode firstRef = ArgumentList[0] as PnPQryNode;
                        retVal = ExecuteArg(firstRef, o);
                        if (this.IsNillNumber(retVal))
                        {
                            PnPQryNode second = ArgumentList[1] as PnPQryNode;
                            retVal = ExecuteArg(second, o);
                        }
                        else
                        {
                            PnPQryNode third = ArgumentList[2] as PnPQryNode;
                            retVal = ExecuteArg(third, o);
                        }
                    }
                    break;

                case FunctionType.eIFEQUALSTHENELSE:
                    {
                        PnPQryNode firstRef = ArgumentList[0] as PnPQryNode;
                        PnPQryNode second = ArgumentList[1] as PnPQryNode;

                        object leftHand = ExecuteArg(firstRef, o);
                        object rightHand = ExecuteArg(second, o);

                        // Compares the two values with object Equals. Column values arrive as
                        // strings, so "1" and "1.0" count as different.
                        if (leftHand.Equals(rightHand))
                        {
                            PnPQryNode third = ArgumentList[2] as PnPQryNode;
                            retVal = ExecuteArg(third, o);
                        }
                        else
                        {
                            PnPQryNode fourth = ArgumentList[3] as PnPQryNode;
                            retVal = ExecuteArg(fourth, o);
                        }
                    }
                    break;

                default:
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// A null node yields DBNull, which IsNillNumber treats as nil.
        /// </summary>
        private object ExecuteArg(PnPQryNode n, object o)
        {
            object retVal = System.DBNull.Value;
            if (null != n)
            {
                retVal = n.executeSExpr(o);
            }
            return retVal;
        }

        /// <summary>
        /// Treats DBNull, zero, and anything that cannot be converted to double as nil. So "0" and
        /// "abc" are nil, and "2.5" is not.
        /// </summary>
        private bool IsNillNumber(object val)
        {
            if (System.Convert.IsDBNull(val))
            {
                return true;
            }

            try
            {
                if (System.Convert.ToDouble(val) != 0)
                {
                    return false;
                }
            }
            catch
            {
                // conversion problem, so treat it as nill
            }

            return true;
        }

        private enum FunctionType
        {
            eNOTNILLNUMBER,
            eIFNILLNUMBER,
            eIFEQUALSTHENELSE,
        };
    }

    /// <summary>
    /// Holds one file's migration result. IsSuccess, MigrationStatus and PercentageConverted are
    /// all computed from TotalPartCount and ErrorPartCount each time they are read.
    /// </summary>
    public class FileMigrationStatus
    {
        public bool Spec { get; set; }

        public int TotalPartCount { get; set; }
        public int ErrorPartCount { get; set; }

        /// <summary>
        /// Maps IsSuccess true to success, false to partial success, and null to failure.
        /// </summary>
        public string MigrationStatus
        {
            get
            {
                if (IsSuccess == true)
                {
                    return Properties.Resources.IDS_SM_STATUS_SUCCESS;
                }

                else if (IsSuccess == false)
                {
                    return Properties.Resources.IDS_SM_STATUS_PARTIALSUCCESS;
                }

                else
                {
                    return Properties.Resources.IDS_SM_STATUS_FAILURE;
                }
            }
        }

        public string MigrationDetails { get; set; }
        public ArrayList MigrationErrorPartRows { get; set; }

        public string SourceFilePath { get; set; }
        public string SourceFileName
        {
            get
            {
                if (string.IsNullOrEmpty(SourceFilePath))
                {
                    return string.Empty;
                }

                return Path.GetFileName(SourceFilePath);
            }
        }

        public string CSVFolder { get; set; }

        public string DestFilePath { get; set; }
        public string DestFileName
        {
            get
            {
                if (string.IsNullOrEmpty(DestFilePath))
                {
                    return string.Empty;
                }

                return Path.GetFileName(DestFilePath);
            }
        }

        public string DestFolder { get; set; }

        public string LogFilePath { get; set; }
        public DateTime Time {get; set;}

        public string DateString
        {
            get
            {
                if (Time.ToString() == null)
                {
                    return string.Empty;
                }

                return Time.ToShortDateString();
            }
        }

        public string TimeString
        {
            get
            {
                if (Time.ToString() == null)
                {
                    return string.Empty;
                }

                return Time.ToShortTimeString();
            }
        }

        /// <summary>
        /// A fully successful file gives 100 and a failed file gives 0. A partial result gives
        /// (Total − Error) / Total × 100; for example 10 parts with 3 errors gives 70.
        /// </summary>
        public double PercentageConverted
        {
            get
            {
                if (IsSuccess == true)
                {
                    return 100.00;
                }

                if (IsSuccess == false)
                {
                    // Get the difference
                    int ConvertedDifference = (TotalPartCount - ErrorPartCount);
                    return (((ConvertedDifference / (double)TotalPartCount) * 100));
                }

                return 0;
            }
        }

        /// <summary>
        /// Three-state result. Total 10 with 0 errors gives true, and 10 with 3 errors gives false.
        /// A total of 0, every part failing, or more errors than parts gives null.
        /// </summary>
        public bool? IsSuccess
        {
            get
            {
                if (TotalPartCount == 0 || TotalPartCount == ErrorPartCount)
                {
                    return null;
                }

                else if (ErrorPartCount == 0)
                {
                    return true;
                }

                else if (TotalPartCount > ErrorPartCount)
                {
                    return false;
                }

                return null;
            }
        }

        /// <summary>
        /// Counts start at zero, so a new status reads as failure with 0 percent until the counts
        /// are set. Time is stamped with the construction time.
        /// </summary>
        public FileMigrationStatus()
        {
            Spec = true;
            TotalPartCount = 0;
            ErrorPartCount = 0;
            MigrationDetails = string.Empty;
            MigrationErrorPartRows = new ArrayList();
            SourceFilePath = string.Empty;
            CSVFolder = string.Empty;
            DestFilePath = string.Empty;
            DestFolder = string.Empty;
            LogFilePath = string.Empty;
            Time = DateTime.Now;
        }
    }

    /// <summary>
    /// Pairs an actuator part with the size range and units it applies to. Used is a plain flag
    /// that callers set.
    /// </summary>
    public class SpecMigrationValveActuator
    {
        public double MinSize { get; set; }
        public double MaxSize { get; set; }
        public string NominalUnit { get; set; }
        public string LengthUnit { get; set; }
        public bool Used { get; set; }
        public PartsRepository.Part Actuator { get; set; }
    }
}
