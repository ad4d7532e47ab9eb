/*
 * Runs reads against a SharePoint list found by name through the inherited GetListByName, and
 * returns the items as a DataTable or a DataSet. The Search methods apply the caller's SPQuery
 * through GetItems, while the GetAll methods read list.Items unfiltered. Each converts the
 * collection with GetDataTable only when it holds items, so an empty result is a new column-less
 * table rather than one with the list's schema.
 */
using System;
using System.Data;
using Microsoft.SharePoint;

namespace SPCommon
{
    public class SPSearchManager : SPCheckList
    {
        private SPList list = null;

        private SPWeb web = null;
        /// <summary>
        /// 根据 传入的sharepoint查询 得到返回的信息结果
        /// </summary>
        /// <param name="listName"></param>
        /// <param name="spquery"></param>
        /// <returns></returns>
        public DataSet SearchListToDataSet(string listName, SPQuery spquery)
        {
            DataSet ret = new DataSet();
            try
            {
                // A missing list returns a DataSet with no tables, while a found list with no
                // matches returns one column-less table, so callers must check Tables.Count before
                // reading Tables[0].
                SPList list = GetListByName(listName);

                if (list == null)
                    return ret;

                DataTable dt = new DataTable();
                SPListItemCollection SPs = list.GetItems(spquery);
                if (SPs != null && SPs.Count != 0)
                    dt = SPs.GetDataTable();
                ret.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;

        }
        /// <summary>
        /// 根据 传入的sharepointQuery对象 得到返回的信息结果
        /// </summary>
        /// <param name="listName"></param>
        /// <param name="spquery"></param>
        /// <returns></returns>
        public DataTable SearchListToTable(string listName, SPQuery spquery)
        {
            DataTable ret = new DataTable();
            try
            {
                SPList list = GetListByName(listName);

                if (list == null)
                    return ret;

                SPListItemCollection SPs = list.GetItems(spquery);
                // When the collection is empty, the column-less table created above is returned.
                if (SPs != null && SPs.Count != 0)
                    ret = SPs.GetDataTable();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// 查询列表的所有数据
        /// </summary>
        /// <param name="listName"></param>
        /// <returns></returns>
        public DataTable GetAllDataToTable(string listName)
        {
            DataTable ret = new DataTable();
            try
            {
                SPList list = GetListByName(listName);
                // An unknown list name yields the empty table, not null.
                if (list != null)
                {
                    SPListItemCollection SPs = list.Items;
                    if (SPs != null && SPs.Count != 0)
                        ret = SPs.GetDataTable();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }
        /// <summary>
        /// 查询列表的所有数据
        /// </summary>
        /// <param name="listName"></param>
        /// <returns></returns>
        public DataSet GetAllDataToDataSet(string listName)
        {
            DataSet ret = new DataSet();
            try
            {
                SPList list = GetListByName(listName);
                DataTable dt = new DataTable();

                if (list != null)
                {
                    SPListItemCollection SPs = list.Items;

                    if (SPs != null && SPs.Count != 0)
                        dt = SPs.GetDataTable();
                }
                // Unlike SearchListToDataSet, a table is added even when the list is missing, so
                // Tables[0] exists whenever no exception is thrown.
                ret.Tables.Add(dt);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }

    }

}
