/*
 * Writes the additions and removals collected in a PropertyManager into a parts repository, once
 * for each table listed on each entry. Automatic acceptance is turned off during the edits and
 * restored afterwards. The return value tells the caller whether any change went through.
 */
using System;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.PnP3dCustomControlLibrary;
using static Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI.EditProperties;
namespace Autodesk.ZenlaTro.PnP3dSpecAndCatalogEditorUI
{
    public static class HelperEditProperties
    {
        public static bool SaveFileChanges(ref PartsRepository.PartsRepository PR, PropertyManager PropertyManager)
        {
            if (PR == null)
            {
                throw new NullReferenceException("Cannot save to null file object.");
            }
            // The caller's AutoAccept setting is saved so it can be put back once all entries are
            // processed.
            bool autoAccept = PR.AutoAccept;
            PR.AutoAccept = false;

            bool bModified = false;

            foreach (AddedProperty ap in PropertyManager.UpdatedProperties)
            {
                foreach (string tableName in ap.Tables)
                {
                    try
                    {
                        // Entries marked eDoNothing, and removals of properties not flagged as in
                        // the database, match neither branch and are skipped.
                        if (ap.AddRemove == EditProperties.eAddRemove.eAddProperty)
                        {
                            PR.AddPartProperty(tableName, ap.PartProperty);
                            bModified = true;
                        }
                        else if (ap.AddRemove == EditProperties.eAddRemove.eRemoveProperty && ap.InDB)
                        {
                            PR.RemovePartProperty(tableName, ap.PartProperty.Name);
                            // After a removal, the property and filter caches for that table are
                            // cleared so later reads of that table are not served from the cached
                            // lists.
                            PR.ClearPartPropertyCache(tableName);
                            PR.ClearFilterCache(tableName);
                            bModified = true;
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure for one table is printed and the loop moves on, so bModified
                        // is true if any single add or remove call returned normally.
                        HelperUtils.PrintException(e, true);
                    }
                }
            }
            PR.AutoAccept = autoAccept;
            return bModified;
        }
    }
}
