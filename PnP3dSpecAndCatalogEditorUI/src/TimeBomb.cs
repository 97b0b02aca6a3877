/*
 * Gates startup on an expiry check, shows a dialog listing items that need upgrade migration, and
 * saves valve-to-actuator mappings into a spec or a catalog. TimeBomb asks the shared ZenlaTro
 * TimeBomb whether the build has expired and blocks with an error dialog if so. The migration
 * dialog joins the given lines into one text block kept behind a collapsible expander.
 * ValveOperatorMappingMgd holds the mappings and the repository it was built with; each save first
 * rewrites the ValveActuatorMap rows and, for a spec, then rebuilds the combined valve parts, all
 * in one edit batch that is committed or cancelled as a whole.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Specification;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;

using PnPNet = Autodesk.ZenlaTro.PnP3dContentMgd;

namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    /// <summary>
    /// Check if time bomb is expired.
    /// </summary>
    public class TimeBomb
    {
        /// <summary>
        /// Read once when the class is first used; because the field is public and not readonly,
        /// other code can reassign it and change what both methods below do.
        /// </summary>
        public static bool TIME_BOMB_ENABLED = Autodesk.ZenlaTro.TimeBomb.IsEnabled;
        /// <summary>
        /// Check time bomb, if time bomb expired return FALSE to stop continue, 
        /// return TRUE if it's valid.
        /// </summary>
        /// <returns>
        /// If return FALSE then quit.
        /// If return TRUE then continue.
        /// </returns>
        public static bool CHECK_TIME_BOMB()
        {
            // With the check turned off the caller may always continue.
            if (!TIME_BOMB_ENABLED)
                return true;

            int dueday;
            // A true result from GetExpired means the due day has passed; the out value is not
            // used on this path.
            if (Autodesk.ZenlaTro.TimeBomb.GetExpired(out dueday))
            {
                // Show an alert if the time has expired and the app needs to be closed
                TaskDialog mdlg = new TaskDialog(Properties.Resources.IDS_TIMEBOMB_TITLE, string.Format(Properties.Resources.IDS_TIMEBOMB_MESSAGE1, Properties.Resources.IDS_SPECCATALOGNAME), Properties.Resources.IDS_TIMEBOMB_MESSAGE2, MessageBoxImage.Error);
                // The dialog is modal, so the false result below is returned only after the user
                // closes it.
                mdlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                mdlg.ShowDialog();
                return false;
            }

            // Not expired: the caller continues without any prompt.
            return true;
        }

        /// <summary>
        /// Returns -1 when the check is off; otherwise returns whatever GetExpired writes to its
        /// out parameter, whether or not it reports expiry.
        /// </summary>
        public static int DayDifference()
        {
            if (!TIME_BOMB_ENABLED)
                return -1;

            int dueday;
            // The expired flag is ignored here; only the due-day value is wanted.
            Autodesk.ZenlaTro.TimeBomb.GetExpired(out dueday);
            return dueday;
        }
    }

    /// <summary>
    /// Interaction logic for UpgradeMigrationRequiredDialog.xaml
    /// </summary>
    public partial class UpgradeMigrationRequiredDialog : Window
    {
        /// <summary>
        /// Joins the lines of text with "\n" between them and shows the result in the scroll
        /// viewer; for example {"a.pspc", "b.pcat"} becomes "a.pspc\nb.pcat", with no trailing
        /// newline, and an empty collection gives an empty string. A null collection makes the
        /// foreach throw.
        /// </summary>
        public UpgradeMigrationRequiredDialog(System.Collections.Specialized.StringCollection text)
        {
            InitializeComponent();
            this.Icon = HelperUtils.loadIcon(PnPAcExeBrandRes.Resourses.SEAppIco);
            string nameWithReleaseYear = PnPAcExeBrandRes.Helper.GetSpecCatalogNameWithReleaseYear();
            // The migration tip names the spec and catalog product together with its release year.
            textBlock3.Text = string.Format(Properties.Resources.IDS_MIGRATION_TIP, nameWithReleaseYear);
            // Initialize Grid collapsed
            gridText.Visibility = Visibility.Collapsed;
            System.Text.StringBuilder strs = new System.Text.StringBuilder(1024);
            // Marks the first line so a separator is written only before the second and later
            // lines.
            bool fFirst = true;
            foreach(String str in text)
            {
                if (!fFirst)
                    strs.Append("\n");
                strs.Append(str);
                fFirst = false;
            }
            scrollViewer1.Content = strs.ToString();
        }

        /// <summary>
        /// Hides the list and switches the expander header to its "show" text.
        /// </summary>
        private void expanderFiles_Collapsed(object sender, RoutedEventArgs e)
        {
            gridText.Visibility = Visibility.Collapsed;
            expanderFiles.Header = Properties.Resources.IDS_SPECLISTVIEWEXPANDER_HEADER_SHOW;
        }

        /// <summary>
        /// Shows the list and switches the expander header to its "hide" text.
        /// </summary>
        private void expanderFiles_Expanded(object sender, RoutedEventArgs e)
        {
            gridText.Visibility = Visibility.Visible;
            expanderFiles.Header = Properties.Resources.IDS_SPECLISTVIEWEXPANDER_HEADER_HIDE;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
    }

    /// <summary>
    /// manage valve operator mapping
    /// </summary>
    public class ValveOperatorMappingMgd
    {
        /// <summary>
        /// Repository that every save reads from and writes to; its AutoAccept flag is changed
        /// during a save and put back afterwards.
        /// </summary>
        private PartsRepository.PartsRepository partsRep;
        /// <summary>
        /// Holds ValveOperatorMapping items, each pairing one actuator with valve bodies and a
        /// nominal diameter From/To range; the item at index 0 decides the valve family id used for
        /// the map rows.
        /// </summary>
        private System.Collections.ArrayList mappings;
        private System.Collections.Generic.List<double> sizeRange;
        /// <summary>
        /// Tells whether the mappings were loaded from a spec or a catalog, which decides which
        /// field of the valve body holds the valve family id.
        /// </summary>
        private ValveOperatorMappingWindow.SourceType sourceType;
        /// <summary>
        /// When not null, receives a RefreshSpec event after every save attempt.
        /// </summary>
        private SnCManager snCManager;
        /// <summary>
        /// Family id that CleanAll uses when no mappings are left.
        /// </summary>
        private string partFamilyId;

        /// <summary>
        /// Keeps references to the arguments without copying them.
        /// </summary>
        public ValveOperatorMappingMgd(PartsRepository.PartsRepository partsRep,
            System.Collections.ArrayList mappings,
            System.Collections.Generic.List<double> sizeRange,
            string partFamilyId,
            ValveOperatorMappingWindow.SourceType sourceType,
            SnCManager snCManager)
        {
            this.partsRep = partsRep;
            this.mappings = mappings;
            this.sizeRange = sizeRange;
            this.partFamilyId = partFamilyId;
            this.sourceType = sourceType;
            this.snCManager = snCManager;
        }

        /// <summary>
        /// Changes are batched by turning AutoAccept off and committing only when every step
        /// succeeds. The caller's AutoAccept value is then restored. Returns false when the save
        /// failed and nothing was committed.
        /// </summary>
        public bool SaveToSpec()
        {
            if (this.mappings.Count < 0)
            {
                return true;
            }

            bool bSaved = false;
            // Saved so the caller's setting is restored after the batch is committed or cancelled.
            bool bAutoAccept = this.partsRep.AutoAccept;
            this.partsRep.AutoAccept = false;
            // A failed save takes back its own changes only; edits made before it stay pending.
            this.partsRep.Database.BeginEdits();

            // No mappings left: remove the combined valve parts and map rows for this family
            // instead of writing new ones.
            if (this.mappings.Count == 0)
            {
                if (this.CleanAll(true))
                {
                    this.partsRep.Database.EndEdits();
                    this.partsRep.AcceptChanges();
                    bSaved = true;
                }
                else
                {
                    this.partsRep.Database.CancelEdits();
                }
            }
            else if (this.SaveToValveMappingTable(ValveOperatorMappingWindow.SourceType.eSpec) && this.SaveToValveTable())
            {
                // Reached only when both table saves returned true; the && skips SaveToValveTable
                // once the map save fails.
                this.partsRep.Database.EndEdits();
                this.partsRep.AcceptChanges();
                bSaved = true;
            }
            else
            {
                this.partsRep.Database.CancelEdits();
            }
            
            // Raised whether or not the save succeeded, so listeners refresh in either case.
            if (this.snCManager != null)
                snCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.RefreshSpec, new ObjectData(string.Empty, string.Empty)));
            
            // Restored after the refresh event, so listeners run while AutoAccept is still off.
            this.partsRep.AutoAccept = bAutoAccept;
            return bSaved;
        }

        /// <summary>
        /// A catalog holds only the map rows, so no combined valve parts are rebuilt here. Returns
        /// false when the save failed and nothing was committed.
        /// </summary>
        public bool SaveToCatalog()
        {
            if (this.mappings.Count < 0)
            {
                return true;
            }

            bool bSaved = false;
            bool bAutoAccept = this.partsRep.AutoAccept;
            this.partsRep.AutoAccept = false;
            // A failed save takes back its own changes only; edits made before it stay pending.
            this.partsRep.Database.BeginEdits();

            // No mappings left: only the map rows for partFamilyId are removed, since
            // CleanAll(false) deletes no valve parts.
            if (this.mappings.Count == 0)
            {
                if (this.CleanAll(false))
                {
                    this.partsRep.Database.EndEdits();
                    this.partsRep.AcceptChanges();
                    bSaved = true;
                }
                else
                {
                    this.partsRep.Database.CancelEdits();
                }
            }
            else if (this.SaveToValveMappingTable(ValveOperatorMappingWindow.SourceType.eCatalog))
            {
                // Commits after the map rows alone are rewritten.
                this.partsRep.Database.EndEdits();
                this.partsRep.AcceptChanges();
                bSaved = true;
            }
            else
            {
                this.partsRep.Database.CancelEdits();
            }
            
            // Raised whether or not the save succeeded.
            if (this.snCManager != null)
                snCManager.RaiseEvent(this, new SpecAndCatalog_EventArgs(SnCEventType.RefreshSpec, new ObjectData(string.Empty, string.Empty)));
            
            this.partsRep.AutoAccept = bAutoAccept;
            return bSaved;
        }

        /// <summary>
        /// Replaces every ValveActuatorMap row for one valve family with one row per mapping that
        /// has valve bodies. Any exception, such as a family id that does not parse as a Guid, is
        /// caught and reported as false so the caller cancels the batch.
        /// </summary>
        private bool SaveToValveMappingTable(ValveOperatorMappingWindow.SourceType toType)
        {
            try
            {
                // Stays unset, and so nothing is removed or added below, when the first mapping
                // has no valve bodies.
                string valvePartFamilyId = string.Empty;
                var sqlTable = this.partsRep.GetPartTable("ValveActuatorMap");
                if (this.mappings.Count > 0)
                {
                    // Only the first mapping's first valve body is read; every row written below
                    // uses this same family id.
                    ValveOperatorMapping mapping = (ValveOperatorMapping)this.mappings[0];
                    if (mapping.ValveBodies.Length != 0)
                    {
                        // Spec parts carry both a spec and a catalog family id: a spec target uses
                        // the valve body family column and a catalog target uses
                        // CatalogPartFamilyId. Catalog-sourced parts use their own PartFamilyID.
                        if (sourceType == ValveOperatorMappingWindow.SourceType.eSpec)
                        {
                            if (toType == ValveOperatorMappingWindow.SourceType.eSpec)
                            {
                                valvePartFamilyId = mapping.ValveBodies[0][HelperUtils.ValveBodyFamilyId].ToString();
                            }
                            else
                            {
                                valvePartFamilyId = mapping.ValveBodies[0]["CatalogPartFamilyId"].ToString();
                            }
                        }
                        else
                        {
                            valvePartFamilyId = mapping.ValveBodies[0].PartFamilyID;
                        }

                        // Builds the filter with the repository's identifier and literal helpers
                        // rather than by joining raw text.
                        string sqlWhere2 = string.Format("{0}={1}",
                            PnPDatabase.ToSQLIdentifier("ValvePartFamilyId"),
                            PnPDatabase.ToSQLLiteral(new Guid(valvePartFamilyId)));
                        var rows2 = sqlTable.Select(sqlWhere2);
                        foreach (PnPRow row in rows2)
                        {
                            // Existing rows for the family are removed first, so saving the same
                            // mappings again does not add duplicate rows.
                            sqlTable.Rows.Remove(row);
                        }
                    }
                }

                foreach (ValveOperatorMapping mapping in this.mappings)
                {
                    // Mappings with no valve bodies add no row.
                    if (mapping.ValveBodies.Length != 0 && !string.IsNullOrEmpty(valvePartFamilyId))
                    {
                        Part part = this.partsRep.NewPart("ValveActuatorMap");
                        // The actuator part's guid becomes the actuator size id of the row.
                        part["ActuatorPartSizeId"] = new Guid(mapping.Actuator.PartGuid);
                        part["ValvePartFamilyId"] = new Guid(valvePartFamilyId);
                        // Units come from each mapping's own first valve body, while the family id
                        // comes from mapping 0.
                        part["NominalUnit"] = mapping.ValveBodies[0].NominalDiameter.Units;
                        part["ValveNominalDiameterFrom"] = mapping.From.Value;
                        part["ValveNominalDiameterTo"] = mapping.To.Value;
                        this.partsRep.AddPart(part);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds one combined valve part per valve body and mapping whose size falls in the
        /// mapping range, then deletes the valve parts that existed before and removes duplicates.
        /// Any exception returns false so the caller cancels the batch.
        /// </summary>
        private bool SaveToValveTable()
        {
            try
            {
                Part curPart;
                // Keyed by PartGuid so a part found through several mappings of the same family is
                // deleted only once.
                System.Collections.Generic.Dictionary<string, Part> dicOldValvs = new System.Collections.Generic.Dictionary<string, Part>();

                // Old parts are gathered before any new part is added, so the new parts are never
                // in this set. A mapping with no valve bodies throws here and the method returns
                // false.
                foreach (ValveOperatorMapping mapping in this.mappings)
                {
                    string sqlWhere = string.Format("{0}={1}",
                        PnPDatabase.ToSQLIdentifier("PartFamilyId"),
                        PnPDatabase.ToSQLLiteral(new Guid(mapping.ValveBodies[0].PartFamilyID)));
                    using (PartQueryResults pqr = this.partsRep.SelectParts(HelperUtils.Valve, sqlWhere))
                    {
                        while ((curPart = pqr.NextPart()) != null)
                        {
                            if (!dicOldValvs.ContainsKey(curPart.PartGuid))
                                dicOldValvs.Add(curPart.PartGuid, curPart);
                        }
                    }
                }

                System.Collections.Generic.List<string> ports = new System.Collections.Generic.List<string>();

                foreach (ValveOperatorMapping mapping in this.mappings)
                {
                    foreach (Part valveBody in mapping.ValveBodies)
                    {

                        // The range is inclusive at both ends; for example with From 2 and To 6,
                        // bodies of size 2, 4 and 6 are used and size 8 is skipped.
                        double dVal = valveBody.NominalDiameter.Value;
                        if (dVal < mapping.From.Value) continue;
                        if (dVal > mapping.To.Value) continue;
                        {
                            Part part = this.partsRep.NewPart(HelperUtils.Valve);
                            // Copies every valve body property except Size into the new part.
                            foreach (String name in valveBody.PropertyNames)
                            {
                                if(name != "Size")
                                    part[name] = valveBody[name];
                            }
                            // Rewrites the long description from the valve family description and
                            // the actuator's type, width and height.
                            PipePartSpecification.UpdateValveLongDesc(part, valveBody[HelperUtils.PartFamilyLongDesc].ToString(), mapping.Actuator[HelperUtils.ActuatorType].ToString(), mapping.Actuator[HelperUtils.ActuatorWidth].ToString(), mapping.Actuator[HelperUtils.ActuatorHeight].ToString());
                            // The domain is copied before the BLK test below, so that test sees
                            // the valve body's domain.
                            part.Geometry.Domain = valveBody.Geometry.Domain;
                            part[HelperUtils.ValveBodyPartSizeId] = valveBody[HelperUtils.ValveBodyPartSizeId];
                            part[HelperUtils.ActuatorFamilyName] = mapping.Actuator[HelperUtils.PartFamilyLongDesc];
                            part[HelperUtils.ActuatorFamilyId] = mapping.Actuator[HelperUtils.PartFamilyId];
                            part[HelperUtils.ActuatorPartSizeId] = mapping.Actuator[HelperUtils.SizeRecordId];
                            part[HelperUtils.ActuatorType] = mapping.Actuator[HelperUtils.ActuatorType];
                            // Only when neither actuator nor valve is a BLK part are the two
                            // geometry templates merged; otherwise the valve body's own template
                            // is kept.
                            if (mapping.Actuator.Geometry.Domain != "BLK"
                                && part.Geometry.Domain != "BLK")
                            {
                                part[HelperUtils.ActuatorHeight] = mapping.Actuator[HelperUtils.ActuatorHeight];
                                part[HelperUtils.ActuatorWidth] = mapping.Actuator[HelperUtils.ActuatorWidth];
                                var merger = PnPNet.ParameterMerger.GetInstance();
                                string gt = string.Empty;
                                string gtd = string.Empty;
                                // The merger takes the valve and actuator template and parameter
                                // definition pairs and writes the merged template to gt and the
                                // merged definition to gtd.
                                merger.ChangeParams(valveBody[HelperUtils.ContentGeometryTemplate].ToString(),
                                    valveBody[HelperUtils.ContentGeometryParamDefinition].ToString(),
                                    mapping.Actuator[HelperUtils.ContentGeometryTemplate].ToString(),
                                    mapping.Actuator[HelperUtils.ContentGeometryParamDefinition].ToString(), ref gt, ref gtd);
                                part[HelperUtils.ContentGeometryParamDefinition] = gtd;
                                part[HelperUtils.ContentGeometryTemplate] = gt;
                            }
                            else
                            {
                                part[HelperUtils.ContentGeometryParamDefinition] = valveBody[HelperUtils.ContentGeometryParamDefinition].ToString();
                                part[HelperUtils.ContentGeometryTemplate] = valveBody[HelperUtils.ContentGeometryTemplate].ToString();
                            }
                            

                            // Each port of the valve body is copied with all its properties onto a
                            // new port of the same name.
                            foreach (Port vport in valveBody.Ports)
                            {
                                Port port = part.NewPort(vport.Name);
                                foreach (String name in vport.PropertyNames)
                                {
                                    port[name] = vport[name];
                                    // The S1 port's SizeRecordId must be unique among parts built
                                    // in this call; for example when one valve body falls in the
                                    // ranges of two mappings, the first copy keeps its id and the
                                    // second gets a new Guid.
                                    if (name == HelperUtils.SizeRecordId && vport.Name == "S1")
                                    {
                                        if (ports.Contains(port[name].ToString()))
                                            port[name] = Guid.NewGuid();
                                        ports.Add(port[name].ToString());
                                    }
                                }

                                part.Ports.Add(port);
                            }

                            this.partsRep.AddPart(part);
                        }
                    }
                }

                // Old parts are deleted only after every new part was added, so a failure while
                // building leaves the old valves in place for the cancel.
                try
                {
                    foreach (var p in dicOldValvs.Values)
                    {
                        p.Delete();
                    }

                    // Runs after the old parts are gone, so only the new parts remain to be
                    // checked for duplicates.
                    this.ClearSameValve();
                }
                catch (System.Exception ex)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes every valve part whose family, nominal diameter and actuator size id match a
        /// part seen earlier, keeping the first one the query returns; for example parts keyed K,
        /// K, L lose the second K. Exceptions reach the caller's try.
        /// </summary>
        private void ClearSameValve()
        {
            Part curPart;
            System.Collections.Generic.List<string> keys = new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<PartsRepository.Part> partsToBeDeleted = new System.Collections.Generic.List<Part>();

            // An empty filter selects every valve part in the repository, not only those of the
            // current mappings.
            PartQueryResults pqr = this.partsRep.SelectParts(HelperUtils.Valve, string.Empty);
            while ((curPart = pqr.NextPart()) != null)
            {
                // The comma-joined key treats two parts as the same when all three values print
                // the same.
                string key = string.Format("{0},{1},{2}",
                    curPart[HelperUtils.PartFamilyId].ToString(),
                    curPart[HelperUtils.NominalDiameter].ToString(),
                    curPart[HelperUtils.ActuatorPartSizeId].ToString());
                if (keys.Contains(key))
                    partsToBeDeleted.Add(curPart);
                else
                    keys.Add(key);
            }

            // Deletion waits until the scan ends instead of deleting while the query is being
            // read.
            foreach (Part p in partsToBeDeleted)
            {
                p.Delete();
            }
        }

        /// <summary>
        /// Removes the combined valve parts of partFamilyId when isSpec is true, then the map rows
        /// of the valve family; each step returns false on any exception so the caller cancels.
        /// </summary>
        private bool CleanAll(bool isSpec)
        {
            // For a spec it is taken from the deleted parts; for a catalog partFamilyId is itself
            // the valve family id.
            string valvePartFamilyId = string.Empty;
            try
            {
                if (isSpec)
                {
                    Part curPart = null;
                    string sqlWhere = string.Format("{0}={1}",
                        PnPDatabase.ToSQLIdentifier("PartFamilyId"),
                        PnPDatabase.ToSQLLiteral(new Guid(this.partFamilyId)));
                    using (PartQueryResults pqr = this.partsRep.SelectParts("Valve", sqlWhere))
                    {
                        while ((curPart = pqr.NextPart()) != null)
                        {
                            // When several parts match, the value from the last one read is used
                            // for the map-row delete.
                            valvePartFamilyId = curPart[HelperUtils.ValveBodyFamilyId].ToString();
                            curPart.Delete();
                        }
                    }
                }
                else
                {
                    valvePartFamilyId = this.partFamilyId;
                }

            }
            catch (System.Exception ex)
            {
                return false;
            }

            try
            {
                // Needs a value that parses as a Guid; one that does not makes this step return
                // false.
                string sqlWhere2 = string.Format("{0}={1}",
                    PnPDatabase.ToSQLIdentifier("ValvePartFamilyId"),
                    PnPDatabase.ToSQLLiteral(new Guid(valvePartFamilyId)));
                var rows = this.partsRep.GetPartTable("ValveActuatorMap").Select(sqlWhere2);
                foreach (PnPRow row in rows)
                {
                    // Rows are marked deleted here, while SaveToValveMappingTable takes its old
                    // rows out of the Rows collection.
                    row.Delete();
                }

            }
            catch (System.Exception ex)
            {
                return false;
            }

            return true;
        }
    }
}
