/*
 * Exports parts from a parts repository into a multi-sheet spreadsheet, with one sheet per part
 * family and one data row per part. ExportToXlsFile groups the part families of each part type.
 * For the first part of a family it calls GetSheetDescription to work out the columns, images and
 * port layout. It then calls FechPartFamilyData to walk the family's query results into a
 * DataTable. The sheet descriptions, keyed by sheet name, travel with the tables to the export
 * manager, and P3D families of one part type that share a geometry script and port layout reuse
 * one description object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Collections.Specialized;
using System.Collections;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.PnP3dContentMgd;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using System.Windows;
using System.Text.RegularExpressions;
using Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.Properties;
using System.Linq;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Stateless holder of static export helpers; every piece of state lives in locals that are
    /// passed between the methods.
    /// </summary>
    internal class G2FormatExcelExporter
    {
        /// <summary>
        /// Builds the sheet list and data sources, then hands them to the export manager. partDic
        /// limits which part types and family ids are exported, and null means every available
        /// type. partFamilyDic limits which rows of a family are exported. existSheets and
        /// existSources are appended after the new sheets, but only when both are non-empty.
        /// </summary>
        public static void ExportToXlsFile(PartsRepository.PartsRepository rp, String excelFileName, Boolean isSpec, Boolean isToCatalogBuilder,
                                           Dictionary<String, StringCollection> partDic,
                                           Dictionary<String, PnPRowIdArray> partFamilyDic,
                                           StringCollection existSheets, ArrayList existSources)
        {
            // A read-only target ends the export with a message before any repository work or
            // progress dialog starts.
            if (HelperUtils.isFileReadOnly(excelFileName))
            {
                MessageBox.Show(Resources.IDS_CB_EXPORTING_READONLY_ALERT);
                return;
            }
            // Dimension images are written into a folder beside the target file, so the directory
            // is passed on to GetSheetDescription.
            string ExportDir = Path.GetDirectoryName(excelFileName);
            Dictionary<String, ISheetDescription> SheetDictionary = new Dictionary<String, ISheetDescription>();
            StringCollection newSheets = new StringCollection();
            ArrayList OrigXlsSources = new ArrayList();
            StringCollection PartTypes = new StringCollection();
            // Without a filter every part type in the repository is scanned; with one, only the
            // types used as keys are scanned.
            if (partDic == null)
            {
                PartTypes = rp.GetAvailablePartTypes();
            }
            else
            {
                foreach (String partType in partDic.Keys)
                {
                    PartTypes.Add(partType);
                }
            }
            PnPTable table = rp.GetPartTable("EngineeringItems");
            StringCollection cols = new StringCollection();
            cols.Add(HelperUtils.PartFamilyId);
            // This distinct family-id table only sizes the progress bar and is not used for
            // export.
            DataTable data = table.SelectDistinct(cols, string.Empty, null);

            // Assuming we don't have any extra data sources from the existing file, we multiply the count by 2 to allow for the
            // extra sheet reads that will be performed
            ProgressDialog pd = new ProgressDialog();
            pd.Show();
            // Each family step advances the bar by 100 / (families × 2.02), which leaves room for
            // the later sheet reads. For example, 50 families give 100 / 101 ≈ 0.99 per step, so
            // the family loop fills about half the bar.
            pd.ProgressIncrement = 100.0 / (data.Rows.Count * 2.02);
            pd.SetMainOperationText(string.Format(PnP3dExportManager.MainTitle, 1));
            pd.SetSubTitleText(PnP3dExportManager.SubTitle1);

            foreach (String PartType in PartTypes)
            {
                PnPTable partTable = rp.GetPartTable(PartType);
                StringCollection ClassProperties = rp.GetPartPropertyNames(PartType, false, false);

                // Maps family id to the first short description seen for it, so a family that
                // shows up with several descriptions still yields one sheet.
                Dictionary<String, String> DistinctPartFamilyIDs = new Dictionary<String, String>();
                StringCollection cols2 = new StringCollection();
                cols2.Add(HelperUtils.PartFamilyId);
                cols2.Add(HelperUtils.ShortDescription);

                DataTable part_data = partTable.SelectDistinct(cols2, string.Empty, null);
                foreach (System.Data.DataRow dr in part_data.Rows)
                {
                    // The first pair wins; later rows with an id already present are ignored.
                    if (!DistinctPartFamilyIDs.ContainsKey(dr[0].ToString()))
                    {
                        if (partDic == null)
                        {
                            DistinctPartFamilyIDs.Add(dr[0].ToString(), dr[1].ToString());
                        }
                        else
                        {
                            // Under a filter, only family ids listed for this part type are kept.
                            // The lookup cannot miss because PartTypes came from partDic's own
                            // keys.
                            if (partDic[PartType].Contains(dr[0].ToString()))
                            {
                                DistinctPartFamilyIDs.Add(dr[0].ToString(), dr[1].ToString());
                            }
                        }
                    }
                }

                foreach (KeyValuePair<String, String> kvp in DistinctPartFamilyIDs)
                {
                    String PartFamilyID = kvp.Key;
                    PartQueryResults results = null;
                    // A family with an explicit row-id list is queried for just those rows, with
                    // no sort order. Any other family is queried in full by its guid.
                    if ((partFamilyDic != null) && (partFamilyDic.ContainsKey(PartFamilyID)))
                    {
                        List<PnPSortItem> sortOrder = new List<PnPSortItem>();
                        results = rp.SelectParts(PartType, string.Empty, partFamilyDic[PartFamilyID], sortOrder);
                    }
                    else
                    {
                        results = rp.SelectPartsByFamilyGuid(PartType, PartFamilyID);
                    }
                    // The first part both shapes the sheet description and is the first row
                    // FechPartFamilyData writes, so the cursor is not rewound.
                    Part part = results.NextPart();

                    SheetDescriptionData sheet = GetSheetDescription(rp, ExportDir, PartType, part, PartFamilyID);
                    // A new description is replaced by an earlier one only for P3D geometry with
                    // the same part type, the same all-ports-same flag and the same geometry
                    // script. Such families then share one description object, including its Image
                    // and GeoParms, across several sheet names.
                    foreach (SheetDescriptionData sData in SheetDictionary.Values)
                    {
                        if (sData.PartType.Equals(PartType) &&
                           sheet.GraphicMode.Equals("P3D") &&
                           sData.bAllPortSame.Equals(sheet.bAllPortSame) &&
                           sData.GeoScript.Equals(sheet.GeoScript))
                        {
                            sheet = null;
                            sheet = sData;
                            break;
                        }
                    }

                    string partType = part.PartType.ToUpper();
                    // Consumes the rest of the query results. On return, part and results have
                    // been advanced to the end.
                    DataTable dt = FechPartFamilyData(kvp.Value, ClassProperties, sheet, ref results, ref part);

                    // The sheet takes the family's short description in upper case, or the
                    // upper-cased part type when the description is empty. The name is cut to 25
                    // characters before it is normalised against the names already used.
                    string sheetName = string.IsNullOrEmpty(kvp.Value) ? partType : kvp.Value.ToUpper();
                    if (sheetName.Length > 25)
                    {
                        sheetName = sheetName.Substring(0, 25);
                    }
                    sheetName = G2ExcelFileDecorator.NormalizeSheetName(sheetName, SheetDictionary.Keys, 0);
                    newSheets.Add(sheetName);
                    StringCollection columnHeadings = new StringCollection();
                    // Column headings follow the key order of the description's column dictionary,
                    // which is the same order FechPartFamilyData uses for the table columns.
                    columnHeadings.AddRange(sheet.ColumnDescriptions.Keys.ToArray());
                    G2ExportSource source = new G2ExportSource(sheetName, columnHeadings, dt, false);
                    source.ColumnDscs = sheet.ColumnDescriptions;
                    OrigXlsSources.Add(source);
                    // Keys must stay distinct here, since Dictionary.Add throws on a duplicate
                    // sheet name.
                    SheetDictionary.Add(sheetName, sheet);
                    pd.SetSubOperationText(sheetName ?? "");
                    pd.ProgressStep();
                }
            }
            // When nothing was collected, the bar is marked complete and the export stops without
            // writing a file.
            if ((newSheets.Count.Equals(0)) || (OrigXlsSources.Count.Equals(0)))
            {
                pd.ProgressStepComplete();
                return;
            }
            // Sheets carried over from an existing workbook go after the newly built ones, in both
            // the name list and the source list, so positions stay paired.
            if ((existSheets != null) && (existSheets.Count > 0) && (existSources != null) && (existSources.Count > 0))
            {
                foreach (String sheetName in existSheets)
                {
                    newSheets.Add(sheetName);
                }
                OrigXlsSources.AddRange(existSources);
            }

            // Outside the catalog-builder path, a marker sheet named after the spec or catalog
            // flag is put first. It has one Dummy column and is built with true as the source's
            // last argument. It is added only if a sheet of that name is not already present.
            if (!isToCatalogBuilder)
            {
                string flag = PnP3dExportManager.CatalogDataFlag;
                if (isSpec)
                {
                    flag = PnP3dExportManager.SpecDataFlag;
                }
                if (!newSheets.Contains(flag))
                {
                    newSheets.Insert(0, flag);
                    StringCollection headings = new StringCollection();
                    headings.Add("Dummy");
                    DataTable dt = new DataTable(flag);
                    dt.Columns.Add("Dummy");
                    OrigXlsSources.Insert(0, new G2ExportSource(flag, headings, dt, true));
                }
            }
            // The export target receives the final ordered sheet names. The manager receives the
            // sources in the same order plus the description dictionary, which holds images and
            // column metadata per sheet.
            PnPExcelMultiSheetExportTarget excelTarget = new PnPExcelMultiSheetExportTarget(excelFileName, newSheets);
            PnP3dExportManager exportManager = new PnP3dExportManager(null, excelTarget, OrigXlsSources);
            exportManager.ProgressBar = pd;
            exportManager.Export(true, SheetDictionary);
            pd.ProgressStepComplete();
            pd.Close();
        }

        /// <summary>
        /// Same export with no existing sheets to merge.
        /// </summary>
        public static void ExportToXlsFile(PartsRepository.PartsRepository rp, String ExcelFileName, Boolean isSpec, Boolean isToCatalogBuilder,
                                           Dictionary<String, StringCollection> partDic,
                                           Dictionary<String, PnPRowIdArray> partFamilyDic)
        {
            ExportToXlsFile(rp, ExcelFileName, isSpec, isToCatalogBuilder, partDic, partFamilyDic, null, null);
        }

        /// <summary>
        /// Exports every part type and family with no filters and no merge.
        /// </summary>
        public static void ExportToXlsFile(PartsRepository.PartsRepository rp, String ExcelFileName, Boolean isSpec, Boolean isToCatalogBuilder)
        {
            ExportToXlsFile(rp, ExcelFileName, isSpec, isToCatalogBuilder, null, null);
        }

        /// <summary>
        /// Works out the column layout and images for one family from a sample part. Columns are
        /// added in this order: Preview and Sizes; then either the shape name and geometry
        /// parameters (P3D) or the block name and drawing path (BLK); then part and port properties
        /// from AddPartProperties. A hidden PnPID column is added last if none is present. It also
        /// records whether all ports look alike and how many size rows the family has.
        /// </summary>
        public static SheetDescriptionData GetSheetDescription(PartsRepository.PartsRepository rp, String xlsDir, String PartType, Part part, String FamilyID)
        {
            SheetDescriptionData sheet = new SheetDescriptionData();
            Dictionary<String, ExportViewColumnDsc> columnDescriptions = new Dictionary<string, ExportViewColumnDsc>();
            sheet.PartType = PartType;
            // The geometry domain, in upper case, picks the branch below; domains other than P3D
            // and BLK get neither geometry columns nor images.
            sheet.GraphicMode = part.Geometry.Domain.ToUpper();

            String propName = HelperUtils.Preview;
            String displayName = HelperUtils.PreviewDisp;
            G2ExcelFileDecorator.AddColumnDescription(columnDescriptions, propName, displayName);

            propName = HelperUtils.Sizes;
            displayName = HelperUtils.SizesDisp;
            G2ExcelFileDecorator.AddColumnDescription(columnDescriptions, propName, displayName);

            if (sheet.GraphicMode.Equals("P3D"))
            {
                propName = HelperUtils.ShapeName;
                displayName = HelperUtils.ShapeNameDisp;
                G2ExcelFileDecorator.AddColumnDescription(columnDescriptions, propName, displayName);

                PnP3dACPAdapter acpAdapter = new PnP3dACPAdapter();
                string geoScriptName = part.Geometry.Name;

                sheet.GeoScript = geoScriptName;
                // When script metadata is found, its parameter list defines the numeric geometry
                // columns, with each parameter's long tip kept. Otherwise the names are parsed out
                // of the part's geometry definition.
                PnP3dACPScript acpScript = acpAdapter.getMetaData(geoScriptName);

                if (acpScript != null)
                {
                    List<PnP3dACPParam> parms = acpScript.Params;
                    string geoParms = string.Empty;
                    foreach (PnP3dACPParam parm in parms)
                    {
                        G2ExcelFileDecorator.AddColumnDescription(columnDescriptions, parm.ParamName,
                                                                  parm.ParamName, typeof(Double).ToString(), parm.LongTip, false);
                        // GeoParms becomes a comma-separated list that FechPartFamilyData later
                        // splits to fill values. The Trim removes the trailing comma, so L and D
                        // give "L,D".
                        geoParms += parm.ParamName + ',';
                    }
                    geoParms = geoParms.Trim(',');
                    sheet.GeoParms = geoParms;
                }
                else
                {
                    String geoParmList = part.Geometry.Definition;
                    string geoParms = string.Empty;
                    if (!string.IsNullOrEmpty(geoParmList))
                    {
                        // Matches each word directly followed by "=" and an optional signed
                        // decimal. For example, "L=10.5,D=2" yields L and D, while a word followed
                        // by anything other than "=" is skipped.
                        Regex regexParm = new Regex(@"\w+(?==-?\d*\.*\d*)");
                        foreach (Match match in regexParm.Matches(geoParmList))
                        {
                            string parmName = match.Value;
                            G2ExcelFileDecorator.AddColumnDescription(columnDescriptions, parmName,
                                                                          parmName, typeof(Double).ToString(), string.Empty, false);
                            geoParms += parmName + ',';
                        }
                    }
                    geoParms = geoParms.Trim(',');
                    sheet.GeoParms = geoParms;
                }


                // Adds the geometry-parameter-definition column from the part; FechPartFamilyData
                // fills it with GeoParms.
                G2ExcelFileDecorator.AddColumnDescription(columnDescriptions, part, HelperUtils.ContentGeometryParamDefinition, true); ;

                // Image lookups happen only while the description has no image yet.
                if (sheet.Image == null)
                {
                    sheet.Image = acpAdapter.getImage(part, PnP3dContentAdapter.imageType.SQUARED);
                }

                if (sheet.DimensionImage == null)
                {
                    sheet.DimensionImage = acpAdapter.getSizingImage(geoScriptName);
                    if (sheet.DimensionImage != null)
                    {
                        // A sizing image is written to disk only when the export directory is
                        // known. It goes into a DimImages subfolder as <script>_640.png, an
                        // existing file is reused rather than overwritten, and the path is kept
                        // for the export.
                        if (!string.IsNullOrEmpty(xlsDir))
                        {
                            string exportDir = Path.Combine(xlsDir, "DimImages");
                            if (!Directory.Exists(exportDir))
                            {
                                Directory.CreateDirectory(exportDir);
                            }
                            String pngFileName = geoScriptName + "_640" + ".png";
                            String imageFile = Path.Combine(exportDir, pngFileName);
                            if (!File.Exists(imageFile))
                            {
                                sheet.DimensionImage.Save(imageFile);
                            }
                            sheet.DimensionImagePath = imageFile;
                        }
                    }
                }
            }
            else if (sheet.GraphicMode.Equals("BLK"))
            {
                propName = HelperUtils.BlockName;
                displayName = HelperUtils.BlockNameDisp;
                G2ExcelFileDecorator.AddColumnDescription(columnDescriptions, propName, displayName);

                propName = HelperUtils.DwgPath;
                displayName = HelperUtils.DwgPathDisp;
                G2ExcelFileDecorator.AddColumnDescription(columnDescriptions, propName, displayName);

                G2ExcelFileDecorator.AddColumnDescription(columnDescriptions, part, HelperUtils.ContentGeometryParamDefinition, true);
            }

            // All ports count as the same unless some property, other than PortName in any letter
            // case, has a non-null value on a later port that differs from port 0's value. A
            // property that is null on port 0 is not compared, and a part with zero or one port
            // stays "same".
            PortCollection Ports = part.Ports;
            Boolean AllPortsSame = true;
            int portCount = Ports.Count;
            if (portCount > 0)
            {
                StringCollection PortPropNames = rp.GetPortPropertyNames(part.PartType, true);
                foreach (String PropName in PortPropNames)
                {
                    if (string.Compare(PropName, "PortName", true) != 0)
                    {
                        object objValue = Ports[0][PropName];
                        if (objValue != null)
                        {
                            for (int portIdx = 1; portIdx < Ports.Count; portIdx++)
                            {
                                object objValuei = Ports[portIdx][PropName];
                                if ((objValuei != null) && (!objValue.Equals(objValuei)))
                                {
                                    // The first difference settles the answer, so both loops stop
                                    // there.
                                    AllPortsSame = false;
                                    break;
                                }
                            }
                            if (!AllPortsSame)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            // This flag decides whether FechPartFamilyData writes one shared port column group
            // (_S-ALL) or one group per port (_S1, _S2, …). The same flag is passed to
            // AddPartProperties, which builds the matching columns.
            sheet.bAllPortSame = AllPortsSame;
            G2ExcelFileDecorator.AddPartProperties(rp, PartType, part, columnDescriptions, AllPortsSame, portCount);

            // PnPID is needed in every row as the part key, but it is kept hidden from the sheet.
            if (!columnDescriptions.ContainsKey(PnPDatabase.PnPID))
            {
                G2ExcelFileDecorator.AddColumnDescription(columnDescriptions, PnPDatabase.PnPID, PnPDatabase.PnPID);
                columnDescriptions[PnPDatabase.PnPID].IsHidden = true;
            }

            // Only the number of size entries for the family is kept, as the sheet's row count.
            StringCollection ports = rp.GetPartTypeSizes(PartType, FamilyID, part.LinearUnit, false);
            sheet.RowCnt = ports.Count;
            sheet.ColumnDescriptions = columnDescriptions;
            return sheet;
        }

        /// <summary>
        /// Turns a query cursor into a table named after the family. Row 0 holds each column's
        /// display name, and each later row holds one part. The loop starts from the part passed
        /// in, which must not be null, and pulls parts until NextPart returns null. Both ref
        /// arguments are therefore used up on return.
        /// </summary>
        public static DataTable FechPartFamilyData(String tableName, StringCollection ClassProperties,
                                                   SheetDescriptionData SheetDecoration,
                                                   ref PartQueryResults results, ref Part part)
        {
            DataTable newTable = new DataTable(tableName);
            StringCollection headings = new StringCollection();
            // Table columns come from the description keys, so every column this method writes
            // must be among those keys. Setting a DataRow column that does not exist throws.
            headings.AddRange(SheetDecoration.ColumnDescriptions.Keys.ToArray());
            foreach (String heading in headings)
            {
                newTable.Columns.Add(heading);
            }
            // The display-name row is stored as ordinary data ahead of the part rows, so the
            // sheet's first row serves as its heading.
            System.Data.DataRow headingRow = newTable.NewRow();
            foreach (KeyValuePair<String, ExportViewColumnDsc> headinginfo in SheetDecoration.ColumnDescriptions)
            {
                if (headings.Contains(headinginfo.Key))
                {
                    headingRow[headinginfo.Key] = headinginfo.Value.DisplayName;
                }
            }
            newTable.Rows.Add(headingRow);
            do
            {
                System.Data.DataRow row = newTable.NewRow();
                // A ShapeName column marks a P3D sheet; each part then gets its script name and
                // its parameter values read from its own geometry definition.
                if (headings.Contains(HelperUtils.ShapeName))
                {
                    row[HelperUtils.ShapeName] = part.Geometry.Name;
                    PnP3dACPAdapter acpAdapter = new PnP3dACPAdapter();
                    PnP3dACPScript acpScript = acpAdapter.getMetaData(part.Geometry.Name);
                    if (acpScript != null)
                    {
                        List<PnP3dACPParam> parms = acpScript.Params;
                        foreach (PnP3dACPParam parm in parms)
                        {
                            // The lookbehind reads the number after "Name=". For example, with
                            // definition "L=10.5,D=2" and parameter L, it captures "10.5". A value
                            // is written only when the column exists.
                            Regex regex = new Regex(@"(?<=" + parm.ParamName + @"=)-?\d*\.*\d*");
                            Match match = regex.Match(part.Geometry.Definition);
                            if (match.Success && newTable.Columns.Contains(parm.ParamName))
                            {
                                row[parm.ParamName] = match.Value;
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(SheetDecoration.GeoParms))
                    {
                        // Without script metadata, the parameter names saved as GeoParms when the
                        // description was built are used.
                        String[] parms = SheetDecoration.GeoParms.Split(',');

                        foreach (String parm in parms)
                        {
                            Regex regex = new Regex(@"(?<=" + parm + @"=)-?\d*\.*\d*");
                            Match match = regex.Match(part.Geometry.Definition);
                            if (match.Success && newTable.Columns.Contains(parm))
                            {
                                row[parm] = match.Value;
                            }
                        }
                    }
                }
                // A DwgPath column marks a BLK sheet. The BlockName cell receives the part guid,
                // and the drawing path comes from the content adapter.
                if (headings.Contains(HelperUtils.DwgPath))
                {
                    PnP3dGenericAdapter adapter = new PnP3dGenericAdapter();
                    String partDwgPath = part.PartGuid;
                    row[HelperUtils.BlockName] = partDwgPath;
                    row[HelperUtils.DwgPath] = adapter.getContentDWGPath(part);
                    // Because descriptions can be shared, only the first part that finds the image
                    // empty sets it.
                    if (SheetDecoration.Image == null)
                    {
                        SheetDecoration.Image = adapter.getImage(part, PnP3dContentAdapter.imageType.SQUARED);
                    }
                }

                row[PnPDatabase.PnPID] = part.PartId;
                row[HelperUtils.PartFamilyId] = part.PartFamilyID;
                row[HelperUtils.PnPClassName] = part.PartType;
                // ValveActuator rows leave the Sizes cell empty.
                if (!part.PartType.Equals("ValveActuator"))
                {
                    row[HelperUtils.Sizes] = part[HelperUtils.Size];
                }
                row[HelperUtils.ShortDescription] = part[HelperUtils.ShortDescription];
                row[HelperUtils.ConnectionPortCount] = part.Ports.Count;
                row[HelperUtils.PartFamilyLongDesc] = part[HelperUtils.PartFamilyLongDesc];
                row[HelperUtils.PartSizeLongDesc] = part[HelperUtils.PartSizeLongDesc];
                row[HelperUtils.DesignStd] = part[HelperUtils.DesignStd];
                row[HelperUtils.IndustryStd] = part[HelperUtils.IndustryStd];
                row[HelperUtils.Material] = part[HelperUtils.Material];
                row[HelperUtils.PartCategory] = part[HelperUtils.PartCategory];
                row[HelperUtils.Weight] = part[HelperUtils.Weight];
                row[HelperUtils.WeightUnit] = part[HelperUtils.WeightUnit];

                // Class properties fill only cells the fixed assignments above left blank. A fresh
                // row cell holds DBNull, whose text is empty, so those cells get the part's value
                // and earlier values are not overwritten.
                if (ClassProperties != null)
                {
                    foreach (String prop in ClassProperties)
                    {
                        if (headings.Contains(prop))
                        {
                            if (row[prop] == null || string.IsNullOrEmpty(row[prop].ToString()))
                            {
                                row[prop] = part[prop];
                            }
                        }
                    }
                }

                {
                    object objISODef = part[HelperUtils.ContentIsoSymbolDefinition];
                    if (objISODef != null)
                    {
                        String ISODef = objISODef.ToString();
                        // Pulls the word after SKEY= and after TYPE= out of the ISO symbol
                        // definition; for example, "SKEY=ABCD" gives "ABCD". A missing key leaves
                        // its cell empty.
                        Regex regex = new Regex(@"(?<=SKEY=)\w+");
                        Match match = regex.Match(ISODef);
                        if (match.Success)
                        {
                            row[HelperUtils.Skey] = match.Value;
                        }
                        regex = new Regex(@"(?<=TYPE=)\w+");
                        match = regex.Match(ISODef);
                        if (match.Success)
                        {
                            row[HelperUtils.Type] = match.Value;
                        }
                    }

                    if (SheetDecoration.GeoParms != string.Empty && headings.Contains(HelperUtils.ContentGeometryParamDefinition))
                        row[HelperUtils.ContentGeometryParamDefinition] = SheetDecoration.GeoParms;
                    // Port columns are suffixed by group. When all ports match, a single "_S-ALL"
                    // group is filled from port 0, and the break leaves after the first pass.
                    // Otherwise there is one group per port; for example, 3 ports give _S1, _S2
                    // and _S3, read from Ports[0..2]. A part with no ports writes no port columns.
                    for (int portIdx = 1; portIdx <= part.Ports.Count; portIdx++)
                    {
                        String indx = string.Empty;
                        if (SheetDecoration.bAllPortSame)
                        {
                            indx = "_S-ALL";
                            row[HelperUtils.PortName + indx] = "ALL";
                            // In the shared group, the size-record id cell holds the part guid
                            // rather than a port's own id.
                            row[HelperUtils.SizeRecordId + indx] = part.PartGuid;
                            // The unit is Metric unless port 0's linear unit is Imperial, and the
                            // same value goes into both the nominal-unit and length-unit cells.
                            String nominalUnit = NominalDiameter.Metric;
                            if (part.Ports[0].LinearUnit.Equals(Units.Imperial))
                            {
                                nominalUnit = NominalDiameter.Imperial;
                            }
                            row[HelperUtils.NominalUnit + indx] = nominalUnit;
                            row[HelperUtils.LengthUnit + indx] = nominalUnit;
                            row[HelperUtils.NominalDiameter + indx] = part.Ports[0].NominalDiameter.Value;
                            // Detailed connection values are written only when port 0 has any
                            // property names at all.
                            if (part.Ports[0].PropertyNames.Count > 0)
                            {
                                row[HelperUtils.EndType + indx] = part.Ports[0].EndCondition;
                                row[HelperUtils.Facing + indx] = part.Ports[0][HelperUtils.Facing];
                                row[HelperUtils.GasketStd + indx] = part.Ports[0][HelperUtils.GasketStd];
                                row[HelperUtils.FlangeStd + indx] = part.Ports[0][HelperUtils.FlangeStd];
                                row[HelperUtils.PressureClass + indx] = part.Ports[0][HelperUtils.PressureClass];
                                row[HelperUtils.Schedule + indx] = part.Ports[0][HelperUtils.Schedule];
                                row[HelperUtils.EngagementLength + indx] = part.Ports[0][HelperUtils.EngagementLength];
                                row[HelperUtils.WallThickness + indx] = part.Ports[0][HelperUtils.WallThickness];
                                row[HelperUtils.OuterDiameter + indx] = part.Ports[0][HelperUtils.OuterDiameter];
                                row[HelperUtils.FlangeThickness + indx] = part.Ports[0][HelperUtils.FlangeThickness];
                            }
                            break;
                        }
                        else
                        {
                            indx = "_S" + portIdx.ToString();
                            row[HelperUtils.PortName + indx] = "S" + portIdx.ToString();
                            row[HelperUtils.SizeRecordId + indx] = part.Ports[portIdx - 1][HelperUtils.SizeRecordId];
                            String nominalUnit = NominalDiameter.Metric;
                            // Per-port groups still take the unit and the property-name check from
                            // port 0, while the values themselves come from each port.
                            if (part.Ports[0].LinearUnit.Equals(Units.Imperial))
                            {
                                nominalUnit = NominalDiameter.Imperial;
                            }
                            row[HelperUtils.NominalUnit + indx] = nominalUnit;
                            row[HelperUtils.LengthUnit + indx] = nominalUnit;
                            row[HelperUtils.NominalDiameter + indx] = part.Ports[portIdx - 1].NominalDiameter.Value;
                            if (part.Ports[0].PropertyNames.Count > 0)
                            {
                                row[HelperUtils.EndType + indx] = part.Ports[portIdx - 1].EndCondition;
                                row[HelperUtils.Facing + indx] = part.Ports[portIdx - 1][HelperUtils.Facing];
                                row[HelperUtils.GasketStd + indx] = part.Ports[portIdx - 1][HelperUtils.GasketStd];
                                row[HelperUtils.FlangeStd + indx] = part.Ports[portIdx - 1][HelperUtils.FlangeStd];
                                row[HelperUtils.PressureClass + indx] = part.Ports[portIdx - 1][HelperUtils.PressureClass];
                                row[HelperUtils.Schedule + indx] = part.Ports[portIdx - 1][HelperUtils.Schedule];
                                row[HelperUtils.EngagementLength + indx] = part.Ports[portIdx - 1][HelperUtils.EngagementLength];
                                row[HelperUtils.WallThickness + indx] = part.Ports[portIdx - 1][HelperUtils.WallThickness];
                                row[HelperUtils.OuterDiameter + indx] = part.Ports[portIdx - 1][HelperUtils.OuterDiameter];
                                row[HelperUtils.FlangeThickness + indx] = part.Ports[portIdx - 1][HelperUtils.FlangeThickness];
                            }
                        }
                    }

                }
                newTable.Rows.Add(row);
                // Advances the shared cursor. A null part ends the loop and is what the caller's
                // part variable holds afterwards.
                part = results.NextPart();
            } while (part != null);
            return newTable;
        }
    }
}
