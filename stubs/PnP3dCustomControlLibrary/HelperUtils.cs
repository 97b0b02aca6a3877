// Stand-in for the product's shared control library (Autodesk.ZenlaTro.PnP3dCustomControlLibrary): HelperUtils, the
// names of the part and port properties, the part classes and catalog kinds the editors use, and error reporting.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Autodesk.ZenlaTro.PnP3dCustomControlLibrary
{
    public static partial class HelperUtils
    {
        // Part and port property names, as the parts repository stores them.
        public const string ActuatorHeight = "ActuatorHeight";
        public const string ActuatorType = "ActuatorType";
        public const string ActuatorWidth = "ActuatorWidth";
        public const string BlockInfo = "BlockInfo";
        public const string BoltSize = "BoltSize";
        public const string ConnectionPortCount = "ConnectionPortCount";
        public const string ContentDomain = "ContentDomain";
        public const string ContentGeometryParamDefinition = "ContentGeometryParamDefinition";
        public const string ContentGeometryTemplate = "ContentGeometryTemplate";
        public const string ContentIsoSymbolDefinition = "ContentIsoSymbolDefinition";
        public const string DesignStd = "DesignStd";
        public const string EndType = "EndType";
        public const string EngagementLength = "EngagementLength";
        public const string Facing = "Facing";
        public const string FlangeStd = "FlangeStd";
        public const string FlangeThickness = "FlangeThickness";
        public const string GasketStd = "GasketStd";
        public const string IndustryStd = "IndustryStd";
        public const string ItemCode = "ItemCode";
        public const string LengthUnit = "LengthUnit";
        public const string LinearWeight = "LinearWeight";
        public const string LinearWeightUnit = "LinearWeightUnit";
        public const string Manufacturer = "Manufacturer";
        public const string Material = "Material";
        public const string MaterialCode = "MaterialCode";
        public const string NominalDiameter = "NominalDiameter";
        public const string NominalUnit = "NominalUnit";
        public const string OuterDiameter = "OuterDiameter";
        public const string PartCategory = "PartCategory";
        public const string PartFamilyId = "PartFamilyId";
        public const string PartFamilyLongDesc = "PartFamilyLongDesc";
        public const string PartSizeLongDesc = "PartSizeLongDesc";
        public const string Quantity = "Quantity";
        public const string PartSubType = "PartSubType";
        public const string PnPClassName = "PnPClassName";
        public const string PortName = "PortName";
        public const string PressureClass = "PressureClass";
        public const string Schedule = "Schedule";
        public const string ShortDescription = "ShortDescription";
        public const string Size = "Size";
        public const string SizeRecordId = "SizeRecordId";
        public const string WallThickness = "WallThickness";
        public const string Weight = "Weight";
        public const string WeightUnit = "WeightUnit";
        public const string Skey = "Skey";
        public const string Type = "Type";
        public const string BlockName = "BlockName";
        public const string DwgPath = "DwgPath";
        public const string Preview = "Previews";
        public const string Sizes = "Sizes";
        public const string ShapeName = "ShapeName";

        // Display names of the columns the Excel export adds.
        public const string BlockNameDisp = "Block Name";
        public const string DwgPathDisp = "Drawing Path";
        public const string PreviewDisp = "Previews";
        public const string SizesDisp = "Sizes";
        public const string ShapeNameDisp = "Shape Name";

        // Part classes, categories, catalog kinds, the undefined end type and command names.
        public const string Pipe = "Pipe";
        public const string Nozzle = "Nozzle";
        public const string Nozzles = "Nozzles";
        public const string Support = "Support";
        public const string Supports = "Supports";
        public const string Equipment = "Equipment";
        public const string EngineeringItems = "EngineeringItems";
        /// <summary>The extension of long-description style files.</summary>
        public const string LongDescStyleFileExt = "ldx";
        public const string PipeSupports = "PipeSupports";
        public const string UndefinedET = "Undefined";
        public const string UpdateCheckCommandName = "Check for Catalog Updates";

        // Valves, valve bodies and their actuators.
        public const string Valve = "Valve";
        public const string ValveBody = "ValveBody";
        public const string ValveBodyType = "ValveBodyType";
        public const string ValveBodyFamilyId = "ValveBodyFamilyId";
        public const string ValveBodyPartSizeId = "ValveBodyPartSizeId";
        public const string OperatorType = "OperatorType";
        public const string ActuatorFamilyName = "ActuatorFamilyName";
        public const string ActuatorFamilyId = "ActuatorFamilyId";
        public const string ActuatorPartSizeId = "ActuatorPartSizeId";
        public const string Check = "Check";
        public const string Relief = "Relief";

        /// <summary>
        /// Splits the editor's command line: /product:NAME (or -product:NAME) and /language:NAME name the product and
        /// its language; every other argument is a file to open. Missing switches give null.
        /// </summary>
        public static void ProcessCommandLineArguments(string[] args, out string product, out string language, out System.Collections.Specialized.StringCollection fileNames)
        {
            product = null;
            language = null;
            fileNames = new System.Collections.Specialized.StringCollection();
            foreach (string arg in args ?? new string[0])
            {
                if (string.IsNullOrEmpty(arg))
                    continue;
                string lower = arg.ToLowerInvariant();
                if ((lower.StartsWith("/product:") || lower.StartsWith("-product:")))
                    product = arg.Substring("/product:".Length);
                else if (lower.StartsWith("/language:") || lower.StartsWith("-language:"))
                    language = arg.Substring("/language:".Length);
                else
                    fileNames.Add(arg);
            }
        }

        /// <summary>The icon as a WPF image; null for no icon.</summary>
        public static ImageSource loadIcon(Icon icon)
        {
            if (icon == null)
                return null;
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>The bitmap as a WPF image; null for no bitmap.</summary>
        public static BitmapSource loadBitmap(Bitmap bitmap)
        {
            if (bitmap == null)
                return null;
            return Imaging.CreateBitmapSourceFromHBitmap(bitmap.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>True when the file exists and is marked read-only.</summary>
        public static bool isFileReadOnly(string fileName)
        {
            return File.Exists(fileName) && (File.GetAttributes(fileName) & FileAttributes.ReadOnly) != 0;
        }

        /// <summary>Reports a caught exception on the trace log; with checkOnly nothing more is done.</summary>
        public static void PrintException(this Exception ex, bool checkOnly)
        {
            if (ex == null)
                return;
            Trace.WriteLine(string.Format("{0}: {1}", ex.GetType().Name, ex.Message));
            if (!checkOnly)
                Trace.WriteLine(ex.StackTrace);
        }
    }
}
