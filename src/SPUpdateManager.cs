/*
 * Writes to a SharePoint list found by title through GetListByName: adding, updating or deleting
 * one or several items from a DataTable whose column names are the list's field names, checking
 * whether a query matches anything, and clearing a list. Single-item update and delete act on the
 * first item the query returns and report its ID, or 0 when nothing was touched. Multi-item
 * methods report a bool. When the list is not found, nothing changes and the default is returned.
 * Other errors are rethrown, except failed deletes inside the bulk delete loops, which only turn
 * the result false.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Security;
using System.Data;

namespace SPCommon
{
    public class SPUpdateManager : SPCheckList
    {
        SPWeb web = null;

        /// <summary>
        /// 新增單筆
        /// </summary>
        /// <returns>回傳此筆的ID</returns>
        protected int AddCommandOne(DataTable dt, string listName)
        {
            // Copies each column of row 0 into a new item and returns its ID, ignoring later rows;
            // 0 comes back when the list is not found. Without a Title column, Title is set to
            // "0".
            int rValue = 0;
            try
            {
                SPList s1 = GetListByName(listName);

                if (s1 != null)
                {
                    SPListItem commandLI = s1.Items.Add();

                    bool IsHaveTitle = false;

                    foreach (DataColumn dc in dt.Columns)
                    {
                        // Values are copied by column name, so each column must name a field of
                        // the list.
                        commandLI[dc.ColumnName] = dt.Rows[0][dc.ColumnName];
                        if (dc.ColumnName.Equals("Title"))
                            IsHaveTitle = true;
                    }

                    if (!IsHaveTitle)
                        commandLI["Title"] = "0";

                    commandLI.Update();
                    rValue = commandLI.ID;
                }
            }

            catch (Exception E1)
            {
                throw E1;
            }

            return rValue;
        }

        /// <summary>
        /// 更新單筆
        /// </summary>
        protected int UpdCommandOne(SPQuery vQuery, DataTable dt, string listName)
        {
            // Writes row 0 into the first item the query returns and returns that item's ID. With
            // no match, nothing is written and 0 is returned.
            int rValue = 0;
            try
            {
                SPList s1 = GetListByName(listName);
                SPListItemCollection commandC1;
                if (s1 != null)
                {
                    commandC1 = s1.GetItems(vQuery);
                    foreach (SPListItem commandLI in commandC1)
                    {
                        foreach (DataColumn dc in dt.Columns)
                        {
                            commandLI[dc.ColumnName] = dt.Rows[0][dc.ColumnName];
                        }
                        commandLI.Update();
                        rValue = commandLI.ID;
                        break;
                    }
                }
            }

            catch (Exception E1)
            {
                throw E1;
            }

            return rValue;
        }


        /// <summary>
        /// 刪除單筆
        /// </summary>
        /// <returns>回傳此筆的ID</returns>
        protected int DelCommandOne(SPQuery vQuery, string listName)
        {
            // Only the first matching item is deleted. Its ID is taken before the delete and
            // returned, or 0 when nothing matched.
            int rValue = 0;
            try
            {
                SPList s1 = GetListByName(listName);
                SPListItemCollection commandC1;
                if (s1 != null)
                {
                    commandC1 = s1.GetItems(vQuery);                    
                    
                    foreach (SPListItem commandLI in commandC1)
                    {
                        rValue = commandLI.ID;
                        commandLI.Delete();
                        break;
                    }
                }
            }

            catch (Exception E1)
            {
                rValue = 0;
                throw E1;
            }

            return rValue;
        }



        /// <summary>
        /// 新增複筆
        /// </summary>
        protected bool AddCommand(DataTable dt, string listName)
        {
            // Adds one item per row, each committed on its own, so an error partway leaves earlier
            // rows added. Returns true even for an empty table and false only when the list is not
            // found.
            bool rValue = false;
            try
            {
                SPList s1 = GetListByName(listName);

                if (s1 != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // As in AddCommandOne, Title gets "0" on each new item when the table has
                        // no Title column.
                        SPListItem commandLI = s1.Items.Add();
                        bool IsHaveTitle = false;

                        foreach (DataColumn dc in dt.Columns)
                        {
                            commandLI[dc.ColumnName] = dr[dc.ColumnName];
                            if (dc.ColumnName.Equals("Title"))
                                IsHaveTitle = true;
                        }
                        
                        if (!IsHaveTitle)
                            commandLI["Title"] = "0";

                        commandLI.Update();
                    }
                    rValue = true;
                }
            }
            catch (Exception E1)
            {
                throw E1;
            }
            return rValue;
        }

        /// <summary>
        /// 更新複筆
        /// </summary>
        protected bool UpdCommand(SPQuery vQuery, DataTable dt, string listName)
        {
            bool rValue = false;
            try
            {
                SPList s1 = GetListByName(listName);
                SPListItemCollection commandC1;
                if (s1 != null)
                {
                    // The query runs once. One row is written to every matched item; with several
                    // rows, the i-th row is written to the i-th matched item.
                    commandC1 = s1.GetItems(vQuery);
                    foreach (DataRow dr in dt.Rows)
                    {
                        // iRow is the row's position in the table and is compared with positions
                        // in the query result.
                        int iRow = dt.Rows.IndexOf(dr);
                        if (commandC1 != null && commandC1.Count > 0)
                        {
                            foreach (SPListItem commandLI in commandC1)
                            {
                                // Row i skips every item except the one at position i. For
                                // example, two rows against three matches update items 0 and 1 and
                                // leave item 2, and a row beyond the match count updates nothing.
                                if (dt.Rows.Count > 1 && (iRow >= commandC1.Count || commandC1[iRow].ID != commandLI.ID))
                                    continue;
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    commandLI[dc.ColumnName] = dr[dc.ColumnName];
                                }
                                commandLI.Update();
                            }
                            // True once a row has run against a non-empty result. False when
                            // nothing matched or the table has no rows.
                            rValue = true;
                        }
                    }
                }
            }
            catch (Exception E1)
            {
                throw E1;
            }
            return rValue;
        }

        /// <summary>
        /// 刪除複筆
        /// </summary>
        protected bool DelCommand(SPQuery vQuery, string listName)
        {
            bool rValue = false;
            try
            {
                SPList s1 = GetListByName(listName);
                SPListItemCollection commandC1;
                if (s1 != null)
                {
                    commandC1 = s1.GetItems(vQuery);
                    // With no matches ColCount is -1, so the loop does not run and the result is
                    // true.
                    int ColCount = commandC1.Count - 1;
                    // Deletes from the end so that removing an item does not shift the indexes
                    // still to be visited. A failed delete is skipped and makes the result false.
                    rValue = true;
                    for (int j = ColCount; j > -1; j--)
                    {
                        try
                        {
                            commandC1.Delete(j);
                        }
                        catch
                        {
                            rValue = false;
                        }
                    }
                    // The list itself is updated after the deletes, even when some of them failed.
                    s1.Update();
                }
            }
            catch (Exception E1)
            {
                throw E1;
            }
            return rValue;
        }

        /// <summary>
        /// 建立List
        /// </summary>
        /// <param name="slistName">List Name</param>
        protected virtual SPList CreateList(string slistName)
        {
            // The base version creates nothing and returns null.
            return null;
        }

        /// <summary>
        /// 判斷所查詢的項目是否存在
        /// </summary>
        protected bool CheckData(SPQuery vQuery, string listName)
        {
            // True when the query returns at least one item. False when the list is missing or
            // nothing matches.
            bool rValue = false;
            try
            {
                SPList s1 = GetListByName(listName);
                SPListItemCollection commandC1;
                if (s1 != null)
                {
                    commandC1 = s1.GetItems(vQuery);
                    if (commandC1 != null)
                    {
                        if (commandC1.Count > 0)
                            rValue = true;
                    }
                }
            }

            catch (Exception E1)
            {
                throw E1;
            }

            return rValue;
        }

        /// <summary>
        /// 更新欄位內容
        /// </summary>
        public int UpdDataOne(SPQuery vQuery, DataTable dt, string listName)
        {
            // Same steps as UpdCommandOne: row 0 goes into the first match, whose ID is returned,
            // or 0 when none matched.
            int ReI = 0;
            try
            {
                SPList s1 = GetListByName(listName);
                SPListItemCollection commandC1;
                if (s1 != null)
                {
                    commandC1 = s1.GetItems(vQuery);
                    foreach (SPListItem commandLI in commandC1)
                    {
                        foreach (DataColumn dc in dt.Columns)
                        {
                            commandLI[dc.ColumnName] = dt.Rows[0][dc.ColumnName];
                        }
                        commandLI.Update();
                        ReI = commandLI.ID;
                        break;
                    }
                }
            }

            catch (Exception E1)
            {
                throw E1;
            }

            return ReI;
        }

        /// <summary>
        /// 清空Table中的資料
        /// </summary>
        public bool ClearListData(string listName)
        {
            bool sRe = false;
            try
            {
                SPList s1 = GetListByName(listName);

                if (s1 != null)
                {
                    SPListItemCollection los = s1.Items;

                    // Deletes from the end for the same reason; a failed delete is skipped and
                    // makes the result false, as the list is not empty.
                    int LosCount = los.Count - 1;
                    // An empty list gives true with nothing deleted.
                    sRe = true;
                    for (int j = LosCount; j > -1; j--)
                    {
                        try
                        {
                            los.Delete(j);
                        }
                        catch
                        {
                            sRe = false;
                        }
                    }
                    s1.Update();
                }
            }
            catch (Exception E1)
            {
                sRe = false;
                throw E1;
            }

            return sRe;
        }


    }
}
