/*
 * Moves the price adjustments of one seller workflow instance between the SELLER_RUNNING,
 * SELLER_STORAGE and SELLER_HISTORY schemas, keyed by the SELLERPROINST_ID of the record passed to
 * the constructor. Each method first returns false with "当前流程不存在" when that record is null.
 * PutInStorage archives the stored role prices of each affected commodity to history, replaces
 * them with the running prices, stamps the commodities, then copies the modification rows and the
 * instance record into storage. EndProcess and DeleteProcess run the same cleanup, deleting the
 * instance's running barcodes, prices, commodities and modification rows, and then the instance
 * record.
 */
namespace SuperMap.RealEstate.Seller.Plugins
{
    using System;
    using SuperMap.RealEstate.Seller.Running.Business;
    using SuperMap.RealEstate.WorkFlow.Instance.Business;
    using ROLEPRICEX = SuperMap.RealEstate.Seller.Storage.Business.ROLEPRICE;
    using ROLEPRICEHISTORY = SuperMap.RealEstate.Seller.History.Business.ROLEPRICE;
    using SELLERPROINSTX = SuperMap.RealEstate.Seller.Storage.Business.SELLERPROINST;
    
    /// <summary>
    /// 流程500220的扩展操作类
    /// </summary>
    public class ProInst_500220
    {
        // 模型定义
        private SELLERPROINST _SELLERPROINST = null;
        
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="__SELLERPROINST">当前流程</param>
        public ProInst_500220(SELLERPROINST __SELLERPROINST)
        {
            // The stored record supplies SELLERPROINST_ID to every query below; a null here is not
            // rejected until one of the methods runs.
            _SELLERPROINST = __SELLERPROINST;
        }
		
		/// <summary>
        /// 覆盖存储过程的endprocess方法
        /// </summary>
        public bool EndProcess(ProInst WorkFlowProInst, out string ErrorString)
        {
			// An out parameter must be assigned on every path, so it starts empty and callers see
			// "" on success.
			ErrorString = "";
			
            try
            {
                if (_SELLERPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }

                // Modification rows with TABLE_NAME 'T_SELLERCOMMODITY' keep commodity IDs as text
                // in FIELD_VALUE, hence TO_NUMBER. Barcodes, prices and commodities are all found
                // through T_MODIFYFROMSTORAGE, so those rows must be deleted last; removing them
                // first would leave these three statements matching nothing.
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_SELLERBARCODE A WHERE EXISTS(SELECT 1 \r\n                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND \r\n                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_ROLEPRICE A WHERE EXISTS(SELECT 1 \r\n                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND \r\n                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_SELLERCOMMODITY A WHERE EXISTS(SELECT 1 \r\n                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND \r\n                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString());
                // The instance record is removed only after its running rows; an exception in any
                // statement above skips this line.
                _SELLERPROINST.Delete();
                
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the SQL or from Delete becomes a false result carrying its
                // message.
                ErrorString = ex.Message;

                return false;
            }
        }
        
        /// <summary>
        /// 入库：记录价格调整历史，并将调整后的数据写入存储库
        /// </summary>
        public bool PutInStorage(ProInst WorkFlowProInst, out string ErrorString)
        {
			ErrorString = "";

            // Unlike the other two methods, this one has no catch, so exceptions from the queries
            // below reach the caller.
            if (_SELLERPROINST == null)
            {
                ErrorString = "当前流程不存在";
                return false;
            }

            // Collects the IDs of processed commodities as a comma-separated list, e.g. "12,15",
            // for the ADDTIME update after the loop.
            string sSellerCommodity_ID = "";
			
            SELLERCOMMODITY m_SELLERCOMMODITY = new SELLERCOMMODITY(WorkFlowProInst);
            // Selects the running commodities whose IDs appear in FIELD_VALUE of this instance's
            // modification rows; each commodity is handled on its own.
            foreach (SELLERCOMMODITY s_SELLERCOMMODITY in m_SELLERCOMMODITY.FillCollection("WHERE SELLERCOMMODITY_ID IN (SELECT FIELD_VALUE FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + " AND TABLE_NAME = 'T_SELLERCOMMODITY')"))
            {
                // The empty check decides whether a comma is needed: commodity 12 yields "12",
                // then 15 yields "12,15".
                sSellerCommodity_ID += (sSellerCommodity_ID == "" ? "" : ",") + s_SELLERCOMMODITY.SELLERCOMMODITY_ID.ToString();
                
                ROLEPRICE m_ROLEPRICE = new ROLEPRICE(WorkFlowProInst);
                // Walks the adjusted running prices of this commodity; each is matched by
                // ROLEPRICE_ID against the stored price.
                foreach (ROLEPRICE s_ROLEPRICE in m_ROLEPRICE.FillCollection("WHERE SELLERCOMMODITY_ID = " + s_SELLERCOMMODITY.SELLERCOMMODITY_ID.ToString()))
                {
                    string sRolePrice = "";
                    using (ROLEPRICEX m_ROLEPRICEX = new ROLEPRICEX(WorkFlowProInst))
                    {
                        m_ROLEPRICEX.ROLEPRICE_ID = s_ROLEPRICE.ROLEPRICE_ID;
                        // When no stored price has this ID, Select fails and no history row is
                        // written for this running price.
                        if (m_ROLEPRICEX.Select())
                        {
                            // For a stored name of "2000" no differences are described, but the
                            // history row below is still written, without a description.
                            if (m_ROLEPRICEX.ROLEPRICE_NAME != "2000")
                            {
                                if (s_ROLEPRICE.ROLEPRICE_NAME != m_ROLEPRICEX.ROLEPRICE_NAME)
                                {
                                    // Each difference appends a segment led by a full-width comma,
                                    // e.g. name A to B and box count 6 to 12 gives
                                    // "，价格类型由A调整为B，箱入数由6调整为12".
                                    sRolePrice += "，价格类型由" + m_ROLEPRICEX.ROLEPRICE_NAME + "调整为" + s_ROLEPRICE.ROLEPRICE_NAME;
                                }
                                if (s_ROLEPRICE.SELLDUTY_PARAGRAPH != m_ROLEPRICEX.SELLDUTY_PARAGRAPH)
                                {
                                    sRolePrice += "，售价税率由" + m_ROLEPRICEX.SELLDUTY_PARAGRAPH + "调整为" + s_ROLEPRICE.SELLDUTY_PARAGRAPH;
                                }
                                if (s_ROLEPRICE.BOXENTRY_COUNT != m_ROLEPRICEX.BOXENTRY_COUNT)
                                {
                                    sRolePrice += "，箱入数由" + m_ROLEPRICEX.BOXENTRY_COUNT + "调整为" + s_ROLEPRICE.BOXENTRY_COUNT;
                                }
                                if (s_ROLEPRICE.COMMODITY_BOXSELLPRICE != m_ROLEPRICEX.COMMODITY_BOXSELLPRICE)
                                {
                                    sRolePrice += "，箱售价由" + m_ROLEPRICEX.COMMODITY_BOXSELLPRICE + "调整为" + s_ROLEPRICE.COMMODITY_BOXSELLPRICE;
                                }
                                if (s_ROLEPRICE.SELLTAXPRICE != m_ROLEPRICEX.SELLTAXPRICE)
                                {
                                    sRolePrice += "，含税售价由" + m_ROLEPRICEX.SELLTAXPRICE + "调整为" + s_ROLEPRICE.SELLTAXPRICE;
                                }
                                if (s_ROLEPRICE.SELLPRICE != m_ROLEPRICEX.SELLPRICE)
                                {
                                    sRolePrice += "，除税售价由" + m_ROLEPRICEX.SELLPRICE + "调整为" + s_ROLEPRICE.SELLPRICE;
                                }
                            }
                            
                            ROLEPRICEHISTORY m_ROLEPRICEHISTORY = new ROLEPRICEHISTORY(WorkFlowProInst);
                            // The history row is filled from the stored copy, so history keeps the
                            // values in force before the adjustment.
                            m_ROLEPRICEHISTORY.CopyFrom(m_ROLEPRICEX, true);
                            
                            // A length over 1 means at least one segment was added; Substring(1)
                            // drops the leading full-width comma, giving e.g. "<now>:价格类型由A调整为B".
                            if (sRolePrice.Length > 1)
                            {
                                m_ROLEPRICEHISTORY.ROLEPRICE_DESC = System.DateTime.Now.ToString() + ":" + sRolePrice.Substring(1);
                            }
                            
                            m_ROLEPRICEHISTORY.Insert();
                        }
                    }
                }
                
                // Order matters: old stored prices that the loop above did not archive are archived
                // first, then deleted, then replaced by the running prices; reversing the first two
                // would lose the old prices.
                WorkFlowProInst.ExecuteNonQuery("INSERT INTO SELLER_HISTORY.T_ROLEPRICE SELECT * \r\n                    FROM SELLER_STORAGE.T_ROLEPRICE A WHERE SELLERCOMMODITY_ID = " + s_SELLERCOMMODITY.SELLERCOMMODITY_ID.ToString() + " AND NOT EXISTS(SELECT 1 \r\n                    FROM SELLER_RUNNING.T_ROLEPRICE B WHERE B.ROLEPRICE_ID = A.ROLEPRICE_ID AND B.SELLERCOMMODITY_ID = A.SELLERCOMMODITY_ID)");
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_STORAGE.T_ROLEPRICE A WHERE SELLERCOMMODITY_ID = " + s_SELLERCOMMODITY.SELLERCOMMODITY_ID.ToString());
                WorkFlowProInst.ExecuteNonQuery("INSERT INTO SELLER_STORAGE.T_ROLEPRICE SELECT * \r\n                    FROM SELLER_RUNNING.T_ROLEPRICE A WHERE SELLERCOMMODITY_ID = " + s_SELLERCOMMODITY.SELLERCOMMODITY_ID.ToString());
            }
			
            // Skipped when no commodity matched, which would otherwise produce an empty "IN ()"
            // list.
            if (sSellerCommodity_ID != "")
            {
                // ADDTIME comes from the database's SYSDATE, not the application clock used for
                // the history descriptions.
                WorkFlowProInst.ExecuteNonQuery("UPDATE SELLER_STORAGE.T_SELLERCOMMODITY A SET ADDTIME = SYSDATE \r\n                WHERE SELLERCOMMODITY_ID IN (" + sSellerCommodity_ID + ")");
            }
            // Copies this instance's modification rows into storage; this runs even when no
            // commodity was processed.
            WorkFlowProInst.ExecuteNonQuery("INSERT INTO SELLER_STORAGE.T_MODIFYFROMSTORAGE SELECT * \r\n                FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString());
            
            {
                // The workflow record is added to storage as well; the running record is not
                // deleted by this method.
                SELLERPROINSTX m_SELLERPROINSTX = new SELLERPROINSTX(WorkFlowProInst);
                m_SELLERPROINSTX.CopyFrom(_SELLERPROINST, true);
                m_SELLERPROINSTX.Insert();
            }
			
		    // True whenever nothing threw, including the case where no commodity was found.
		    return true;
		}
		
		/// <summary>
        /// 覆盖存储过程的DeleteProcess方法
        /// </summary>
        public bool DeleteProcess(ProInst WorkFlowProInst, out string ErrorString)
        {
			ErrorString = "";
			
            try
            {
                if (_SELLERPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }

                // Same four deletes in the same order as EndProcess, so the instance's running
                // data is discarded the same way whether the process ends or is deleted.
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_SELLERBARCODE A WHERE EXISTS(SELECT 1 \r\n                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND \r\n                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_ROLEPRICE A WHERE EXISTS(SELECT 1 \r\n                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND \r\n                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_SELLERCOMMODITY A WHERE EXISTS(SELECT 1 \r\n                    FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.SELLERCOMMODITY_ID = TO_NUMBER(B.FIELD_VALUE) AND \r\n                        B.TABLE_NAME = 'T_SELLERCOMMODITY' AND B.SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString() + ")");
                WorkFlowProInst.ExecuteNonQuery("DELETE FROM SELLER_RUNNING.T_MODIFYFROMSTORAGE WHERE SELLERPROINST_ID = " + _SELLERPROINST.SELLERPROINST_ID.ToString());
                // As in EndProcess, the record goes last, only after its running rows are gone.
                _SELLERPROINST.Delete();
                
                return true;
            }
            catch (Exception ex)
            {
                ErrorString = ex.Message;

                return false;
            }
        }
    }
}
