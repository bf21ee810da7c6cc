/*
 * Looks up the seller-side process record whose proinst_id equals a workflow instance's
 * ProInst_ID, and returns it. Throws when no row matches, so callers always get a record that
 * exists.
 */
using System;
using SuperMap.RealEstate.Seller.Running.Business;
using SuperMap.RealEstate.WorkFlow.Instance.Business;

namespace SuperMap.RealEstate.Seller.Plugins
{
    /// <summary>
    /// 流程实例管理（使用同一连接）
    /// </summary>
    public class ProInstHelper
    {
        /// <summary>
        /// 根据流程创建卖场的ProInst实例对象
        /// </summary>
        public static SELLERPROINST GetPropertyProinst(ProInst WorkFlowProInst)
        {
            // Passing the workflow's Transaction makes the search run on the caller's connection,
            // as the class summary says.
            SELLERPROINST __SELLERPROINST = new SELLERPROINST(WorkFlowProInst.Transaction);
            //设置检索参数
            __SELLERPROINST.AddSearchParameter("proinst_id", WorkFlowProInst.ProInst_ID);
            //当数据库存在相关对象，则返回该对象
            if (__SELLERPROINST.Search())
                return __SELLERPROINST;
            else
                throw new Exception("无法获取ProInst实例对象！");
        }
    }
}
