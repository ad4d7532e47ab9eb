using System;
using System.Data;
using System.Web.UI;

namespace SPCommon
{
    public class SPDataTableCopy
    {
        /// <summary>
        /// Copies name and type only, not keys or constraints. Add throws if newtable already has
        /// that name.
        /// </summary>
        public static void CopyTableColumns(DataTable newtable, DataColumnCollection oldcols)
        {
            //---------- Add columns to the new DataTable by traversing the old DataTable
            foreach (DataColumn dc in oldcols)
            {
                newtable.Columns.Add(dc.ColumnName, dc.DataType);
            }
        }
        /// <summary>
        /// Each row is copied value by value, so oldrows must carry every column in oldcols.
        /// </summary>
        public static void CopyTableData(DataTable newtable, DataRow[] oldrows, DataColumnCollection oldcols)
        {
            //-------------add columns
            foreach (DataColumn dc in oldcols)
            {
                newtable.Columns.Add(dc.ColumnName, dc.DataType);
            }
            //-------------add rows
            foreach (DataRow dr in oldrows)
            {
                // NewRow runs after the columns are added, so the row has the full schema.
                DataRow drnew = newtable.NewRow();
                //--------one row
                foreach (DataColumn dc in oldcols)
                {
                    drnew[dc.ColumnName] = dr[dc.ColumnName];
                }
                newtable.Rows.Add(drnew);
            }
        }
        public static void CopyTableData(DataTable newtable, DataTable oldtable)
        {
            //-------------add columns
            //---------- Add columns to the new DataTable by traversing the old DataTable
            foreach (DataColumn dc in oldtable.Columns)
            {
                newtable.Columns.Add(dc.ColumnName, dc.DataType);
            }
            //-------------copy data rows
            foreach (DataRow dr in oldtable.Rows)
            {
                DataRow drnew = newtable.NewRow();
                //--------one row
                foreach (DataColumn dc in oldtable.Columns)
                {
                    drnew[dc.ColumnName] = dr[dc.ColumnName];
                }
                newtable.Rows.Add(drnew);
            }
        }
        /// <summary>
        /// Adds exactly one row, taken from oldrw, which must have every column of oldtable.
        /// </summary>
        public static void CopyTableData(DataTable newtable, DataRow oldrw, DataTable oldtable)
        {
            //-------------add columns
            //---------- Add columns to the new DataTable by traversing the old DataTable
            foreach (DataColumn dc in oldtable.Columns)
            {
                newtable.Columns.Add(dc.ColumnName, dc.DataType);
            }
            //-------------copy data rows
            DataRow drnew = newtable.NewRow();
            //--------one row
            foreach (DataColumn dc in oldtable.Columns)
            {
                drnew[dc.ColumnName] = oldrw[dc.ColumnName];
            }
            newtable.Rows.Add(drnew);
        }
        public static void CopyTableDataNoID(DataTable newtable, DataRow oldrw, DataTable oldtable)
        {
            //-------------add columns
            //---------- Add columns to the new DataTable by traversing the old DataTable
            foreach (DataColumn dc in oldtable.Columns)
            {
                // Equals is case-sensitive, so only a column named exactly ID is skipped.
                if (!dc.ColumnName.Equals("ID"))
                    newtable.Columns.Add(dc.ColumnName, dc.DataType);
            }
            //-------------copy data rows
            DataRow drnew = newtable.NewRow();
            //--------one row
            foreach (DataColumn dc in oldtable.Columns)
            {
                // Must mirror the skip above: newtable has no ID column, so writing to it would
                // throw.
                if (!dc.ColumnName.Equals("ID"))
                    drnew[dc.ColumnName] = oldrw[dc.ColumnName];
            }
            newtable.Rows.Add(drnew);
        }
    }
}
