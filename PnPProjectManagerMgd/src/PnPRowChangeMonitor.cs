/*
 * Reports each inserted or changed row of a project database to a callback, as Insert or Update.
 * The constructor subscribes to RowChanged on every table already there and to the table
 * collection's change event, which hooks tables added later and unhooks removed ones. m_tables
 * records the hooked tables, so Dispose can unsubscribe each of them. Other row actions, and rows
 * that are not PnPRow, never reach the callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// Reports inserted and updated rows of every table of a project database, including tables
    /// added later. The database is a DataSet and its tables are DataTables, whose events are used.
    /// </summary>
    internal sealed class PnPRowChangeMonitor : IDisposable
    {
        private DataSet m_dataSet;
        private Action<PnPRow, PnPTriggerAction> m_callback;
        /// <summary>
        /// Tables subscribed by Hook; checking it keeps a table from being subscribed twice, which
        /// would report each change twice.
        /// </summary>
        private List<DataTable> m_tables = new List<DataTable>();

        public PnPRowChangeMonitor(PnPDatabase db, Action<PnPRow, PnPTriggerAction> callback)
        {
            m_dataSet = db;
            m_callback = callback;
            foreach (DataTable table in m_dataSet.Tables)
            {
                Hook(table);
            }
            m_dataSet.Tables.CollectionChanged += OnTablesChanged;
        }

        public void Dispose()
        {
            // A null data set marks a disposed monitor, so a second Dispose returns here instead
            // of unsubscribing again.
            if (m_dataSet == null)
            {
                return;
            }
            m_dataSet.Tables.CollectionChanged -= OnTablesChanged;
            foreach (DataTable table in m_tables)
            {
                table.RowChanged -= OnRowChanged;
            }
            m_tables.Clear();
            m_dataSet = null;
        }

        private void Hook(DataTable table)
        {
            if (!m_tables.Contains(table))
            {
                table.RowChanged += OnRowChanged;
                m_tables.Add(table);
            }
        }

        private void OnTablesChanged(object sender, CollectionChangeEventArgs e)
        {
            DataTable table = e.Element as DataTable;
            if (table == null)
            {
                return;
            }
            if (e.Action == CollectionChangeAction.Add)
            {
                Hook(table);
            }
            else if (e.Action == CollectionChangeAction.Remove && m_tables.Remove(table))
            {
                table.RowChanged -= OnRowChanged;
            }
        }

        private void OnRowChanged(object sender, DataRowChangeEventArgs e)
        {
            PnPTriggerAction action;
            if (e.Action == DataRowAction.Add)
            {
                action = PnPTriggerAction.Insert;
            }
            else if (e.Action == DataRowAction.Change)
            {
                action = PnPTriggerAction.Update;
            }
            else
            {
                return; // commits, rollbacks and deletes run no rules
            }
            // The callback takes a PnPRow, so rows of any other DataRow type are skipped.
            PnPRow row = e.Row as PnPRow;
            if (row == null)
            {
                return;
            }
            // A failing rule must not break the edit that fired it.
            try
            {
                m_callback(row, action);
            }
            catch (Exception)
            {
            }
        }
    }
}
