/*
 * Loads the seller process record linked to a workflow instance and runs the end, storage and
 * delete steps for it. GetPropertyProinst finds the SELLERPROINST row whose PROINST_ID matches the
 * instance. The step then handles the APPROVED rows that every operation type shares, and passes
 * the record to one of five ProInst_5xxxxx handlers picked by Operation_Type_BaseValue. Handler
 * messages are appended to ErrorString, which this class only appends to, so text builds up across
 * calls on one object. An operation type outside the five cases throws. The other transition hooks
 * do nothing and return true.
 */
using System;
using System.Linq;
using SuperMap.RealEstate.WorkFlow.Instance;
using SuperMap.RealEstate.WorkFlow.Instance.Business;
using SuperMap.RealEstate.WorkFlow.Instance.Interface;
using SuperMap.RealEstate.ServiceModel;
using SuperMap.RealEstate.Seller.Running.Business;
using SuperMap.RealEstate.Seller.Storage.Business;
using SuperMap.RealEstate.Seller.Running.References;
using APPROVED = SuperMap.RealEstate.Seller.Running.Business.APPROVED;
using SELLERPROINST = SuperMap.RealEstate.Seller.Running.Business.SELLERPROINST;

namespace SuperMap.RealEstate.Seller.Plugins
{
    public class SellerProinst : IWorkFlowProInstDataAction, IWorkFlowActInstDataAction
    {
        /// <summary>
        /// One field per operation type. Each dispatch replaces the matching field with a new
        /// handler built on the record just loaded, so a field holds the handler from the last call
        /// of that type.
        /// </summary>
        ProInst_500100 _ProInst_500100 = null;
        ProInst_500200 _ProInst_500200 = null;
        ProInst_500210 _ProInst_500210 = null;
        ProInst_500220 _ProInst_500220 = null;
        ProInst_500300 _ProInst_500300 = null;
        /// <summary>
        /// 返回Error原因
        /// </summary>
        public string ErrorString { get; set; }

        /// <summary>
        /// 实例办结时触发的动作
        /// </summary>
        /// <param name="WorkFlowProInst"></param>
        /// <returns></returns>
        public bool EndProcess(ProInst WorkFlowProInst)
        {
            // The local ErrorString hides the property of the same name, so the property must be
            // written as this.ErrorString; a bare ErrorString there would hit the local.
            bool bReturn = true;
            string ErrorString = "";

            SELLERPROINST _SELLERPROINST = GetPropertyProinst(WorkFlowProInst);
            // The APPROVED rows are deleted before the switch. This happens even when the default
            // case later throws, and before the handler's own EndProcess runs.
            DeleteCommonInfo(_SELLERPROINST);
            switch (WorkFlowProInst.Operation_Type_BaseValue)
            {
                case (int)SellerProinstBaseValueEnum.UnMortgage://解除抵押申请
                    bReturn = false; _ProInst_500100 = new ProInst_500100(_SELLERPROINST);
                    // The result is whatever the handler returns. Its out message is appended even
                    // when empty, so a successful call adds nothing visible.
                    bReturn = _ProInst_500100.EndProcess(WorkFlowProInst, out ErrorString); this.ErrorString += ErrorString;
                    break;
                case (int)SellerProinstBaseValueEnum.UnDeciceFreeze://解除冻结
                    bReturn = false; _ProInst_500200 = new ProInst_500200(_SELLERPROINST);
                    bReturn = _ProInst_500200.EndProcess(WorkFlowProInst, out ErrorString); this.ErrorString += ErrorString;
                    break;
                case (int)SellerProinstBaseValueEnum.UnDeciceFreezeAfterAmendLoan://解除冻结（完成变更贷款）
                    bReturn = false; _ProInst_500210 = new ProInst_500210(_SELLERPROINST);
                    bReturn = _ProInst_500210.EndProcess(WorkFlowProInst, out ErrorString); this.ErrorString += ErrorString;
                    break;
                case (int)SellerProinstBaseValueEnum.UnDeciceFreezeAfterOrderTake://解除冻结（完成订单受理）
                    bReturn = false; _ProInst_500220 = new ProInst_500220(_SELLERPROINST);
                    bReturn = _ProInst_500220.EndProcess(WorkFlowProInst, out ErrorString); this.ErrorString += ErrorString;
                    break;
                case (int)SellerProinstBaseValueEnum.UnDistrain://解除查封
                    bReturn = false; _ProInst_500300 = new ProInst_500300(_SELLERPROINST);
                    bReturn = _ProInst_500300.EndProcess(WorkFlowProInst, out ErrorString); this.ErrorString += ErrorString;
                    break;
                default:
                    // Reached for any type other than the five listed values. By this point the
                    // shared APPROVED step has already run.
                    throw new Exception("Plugins尚未配置");
            }
            return bReturn;
        }
        /// <summary>
        /// 实例生成临时库数据时触发的动作
        /// </summary>
        /// <returns></returns>
        public bool PutInStorage(ProInst WorkFlowProInst)
        {
            bool bReturn = true;
            string ErrorString = "";
            SELLERPROINST _SELLERPROINST = GetPropertyProinst(WorkFlowProInst);
            // The APPROVED rows are copied into storage before the type handler runs, so a handler
            // can expect the storage copies to exist.
            PutInStorageCommonInfo(_SELLERPROINST);
            switch (WorkFlowProInst.Operation_Type_BaseValue)
            {
                case (int)SellerProinstBaseValueEnum.UnMortgage://解除抵押申请
                    bReturn = false; _ProInst_500100 = new ProInst_500100(_SELLERPROINST);
                    bReturn = _ProInst_500100.PutInStorage(WorkFlowProInst, out ErrorString); this.ErrorString += ErrorString;
                    break;
                case (int)SellerProinstBaseValueEnum.UnDeciceFreeze://解除冻结
                    bReturn = false; _ProInst_500200 = new ProInst_500200(_SELLERPROINST);
                    bReturn = _ProInst_500200.PutInStorage(WorkFlowProInst, out ErrorString); this.ErrorString += ErrorString;
                    break;
                case (int)SellerProinstBaseValueEnum.UnDeciceFreezeAfterAmendLoan://解除冻结（完成变更贷款）
                    bReturn = false; _ProInst_500210 = new ProInst_500210(_SELLERPROINST);
                    bReturn = _ProInst_500210.PutInStorage(WorkFlowProInst, out ErrorString); this.ErrorString += ErrorString;
                    break;
                case (int)SellerProinstBaseValueEnum.UnDeciceFreezeAfterOrderTake://解除冻结（完成订单受理）
                    bReturn = false; _ProInst_500220 = new ProInst_500220(_SELLERPROINST);
                    bReturn = _ProInst_500220.PutInStorage(WorkFlowProInst, out ErrorString); this.ErrorString += ErrorString;
                    break;
                case (int)SellerProinstBaseValueEnum.UnDistrain://解除查封
                    bReturn = false; _ProInst_500300 = new ProInst_500300(_SELLERPROINST);
                    bReturn = _ProInst_500300.PutInStorage(WorkFlowProInst, out ErrorString); this.ErrorString += ErrorString;
                    break;
                default:
                    throw new Exception("Plugins尚未配置");
            }
            return bReturn;
        }
        /// <summary>
        /// 删除实例数据时触发的动作
        /// </summary>
        /// <returns></returns>
        public bool DeleteProcess(ProInst WorkFlowProInst)
        {
            // Every path that does not throw overwrites this false with the handler's result.
            bool bReturn = false;
            string ErrorString = "";

            SELLERPROINST _SELLERPROINST = GetPropertyProinst(WorkFlowProInst);
            // This is the same shared cleanup as EndProcess. Both removal events delete the
            // APPROVED rows before the type handler runs.
            DeleteCommonInfo(_SELLERPROINST);
            switch (WorkFlowProInst.Operation_Type_BaseValue)
            {
                case (int)SellerProinstBaseValueEnum.UnMortgage://解除抵押申请
                    bReturn = false; _ProInst_500100 = new ProInst_500100(_SELLERPROINST);
                    bReturn = _ProInst_500100.DeleteProcess(WorkFlowProInst, out ErrorString);
                    this.ErrorString += ErrorString;
                    break;
                case (int)SellerProinstBaseValueEnum.UnDeciceFreeze://解除冻结
                    bReturn = false; _ProInst_500200 = new ProInst_500200(_SELLERPROINST);
                    bReturn = _ProInst_500200.DeleteProcess(WorkFlowProInst, out ErrorString);
                    this.ErrorString += ErrorString;
                    break;
                case (int)SellerProinstBaseValueEnum.UnDeciceFreezeAfterAmendLoan://解除冻结（完成变更贷款）
                    bReturn = false; _ProInst_500210 = new ProInst_500210(_SELLERPROINST);
                    bReturn = _ProInst_500210.DeleteProcess(WorkFlowProInst, out ErrorString);
                    this.ErrorString += ErrorString;
                    break;
                case (int)SellerProinstBaseValueEnum.UnDeciceFreezeAfterOrderTake://解除冻结（完成订单受理）
                    bReturn = false; _ProInst_500220 = new ProInst_500220(_SELLERPROINST);
                    bReturn = _ProInst_500220.DeleteProcess(WorkFlowProInst, out ErrorString);
                    this.ErrorString += ErrorString;
                    break;
                case (int)SellerProinstBaseValueEnum.UnDistrain://解除查封
                    bReturn = false; _ProInst_500300 = new ProInst_500300(_SELLERPROINST);
                    bReturn = _ProInst_500300.DeleteProcess(WorkFlowProInst, out ErrorString);
                    this.ErrorString += ErrorString;
                    break; 
                default:
                    throw new Exception("Plugins尚未配置");
            }
            return bReturn;
        }

        /// <summary>
        /// Deletes each APPROVED row of the running-side collection held by the given record.
        /// </summary>
        public void DeleteCommonInfo(SELLERPROINST _SELLERPROINST)
        {
            foreach (APPROVED _APPROVED in _SELLERPROINST.ApprovedCollection)
            {
                _APPROVED.Delete();
            }
        }
        /// <summary>
        /// Copies each running-side APPROVED row into the storage-side table with the same
        /// APPROVED_ID, replacing any earlier storage copy.
        /// </summary>
        public void PutInStorageCommonInfo(SELLERPROINST _SELLERPROINST)
        {
            // This is the storage-namespace APPROVED. The unqualified APPROVED in this file is
            // aliased to the running-side class.
            SuperMap.RealEstate.Seller.Storage.Business.APPROVED _APPROVED_Storage = null;
            foreach (APPROVED _APPROVED in _SELLERPROINST.ApprovedCollection)
            {
                // A new object is made for each row and bound to the process record's transaction,
                // so the storage writes go through that same transaction.
                _APPROVED_Storage = new SuperMap.RealEstate.Seller.Storage.Business.APPROVED(_SELLERPROINST.Transaction);
                _APPROVED_Storage.APPROVED_ID = _APPROVED.APPROVED_ID;
                // Select looks up an existing storage row by APPROVED_ID. If one exists, it is
                // deleted and ResetProperty clears the loaded values before the copy. For example,
                // running rows A and B, with only A already in storage, give delete-then-insert
                // for A and a plain insert for B.
                if (_APPROVED_Storage.Select())
                {
                    _APPROVED_Storage.Delete(); _APPROVED_Storage.ResetProperty();
                }
                _APPROVED_Storage.CopyFrom(_APPROVED, true);
                _APPROVED_Storage.Insert();
            }
        }
        /// <summary>
        /// Used by all three event methods, so each call re-queries the record rather than caching
        /// it.
        /// </summary>
        public SELLERPROINST GetPropertyProinst(ProInst WorkFlowProInst)
        {
            // The query runs on the workflow instance's transaction, so later reads and writes on
            // this record share it.
            SELLERPROINST _SELLERPROINST = new SELLERPROINST(WorkFlowProInst.Transaction) { };
            _SELLERPROINST.AddSearchParameter("PROINST_ID", WorkFlowProInst.ProInst_ID);
            // Search reports whether a matching row was loaded. When none matches, it throws
            // instead of returning, so callers never receive an unloaded record.
            if (_SELLERPROINST.Search())
            {
                return _SELLERPROINST;
            }
            else
            {
                throw new System.Exception("无法获取ProInst实例对象！");
            }
        }

        #region IWorkFlowProInstDataAction 成员
        /// <summary>
        /// This and the following transition hooks accept the event unconditionally and touch no
        /// data.
        /// </summary>
        public bool OverRuled(ProInst ProInst)
        {
            return true;
        }

        public bool OverRuling(ProInst ProInst)
        {
            return true;
        }

        public bool Transfered(ProInst ProInst)
        {
            return true;
        }

        public bool Transferring(ProInst ProInst)
        {
            return true;
        }

        public bool TurnOvered(ProInst ProInst)
        {
            return true;
        }

        public bool TurnOvering(ProInst ProInst)
        {
            return true;
        }
        #endregion
    }

}
