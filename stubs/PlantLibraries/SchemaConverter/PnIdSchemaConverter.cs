// Stand-in for the product's schema converter (Autodesk.ZenlaTro.SchemaConverter): turns an XML schema into cache tables.
using System.Data;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.SchemaConverter
{
    public static class PnIdSchemaConverter
    {
        /// <summary>
        /// Reads the tables of an .xsd and adds those the database lacks as classes derived from
        /// PnPBase, with their columns; tables already there get their missing columns. When
        /// bSave is set, the database is written to outputPath.
        /// </summary>
        public static bool CreateCacheSchema(string xsdPath, string outputPath, PnPDatabase db, bool bSave)
        {
            DataSet schema = new DataSet();
            schema.ReadXmlSchema(xsdPath);
            PnPTable pnpBase = db.Tables[PnPDatabase.PnPBase];
            foreach (DataTable source in schema.Tables)
            {
                PnPTable table = db.Tables.Contains(source.TableName) ? db.Tables[source.TableName] : null;
                if (table == null)
                {
                    table = new PnPTable(source.TableName, pnpBase, false);
                    db.Tables.Add(table);
                }
                foreach (DataColumn col in source.Columns)
                {
                    if (!table.AllColumns.Contains(col.ColumnName))
                        table.Columns.Add(new PnPColumn(col.ColumnName, col.DataType, col.MaxLength));
                }
            }
            if (bSave && !string.IsNullOrEmpty(outputPath))
                db.SaveAs(outputPath);
            return true;
        }
    }
}
