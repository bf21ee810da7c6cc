// Stand-in for the workflow engine that loads the plug-in: only the instance type and the two
// interfaces that the plug-in implements, with the members that it calls. The engine itself is
// not rebuilt; example/ does its part.
using System.Data.Common;
using SuperMap.RealEstate.ServiceModel;
using SuperMap.RealEstate.WorkFlow.Instance.Business;

namespace SuperMap.RealEstate.WorkFlow.Instance.Business
{
    /// <summary>
    /// A running workflow instance. Everything the plug-in does for it runs on its one transaction,
    /// which the host commits or rolls back.
    /// </summary>
    public class ProInst : DataObject
    {
        public ProInst(DbTransaction Transaction) : base(Transaction) { }

        public decimal? ProInst_ID { get; set; }
        /// <summary>Operation type of the case, one of SellerProinstBaseValueEnum's values.</summary>
        public int Operation_Type_BaseValue { get; set; }
    }
}

namespace SuperMap.RealEstate.WorkFlow.Instance.Interface
{
    /// <summary>Events of a workflow instance; an answer of false stops the step.</summary>
    public interface IWorkFlowProInstDataAction
    {
        bool OverRuled(ProInst ProInst);
        bool OverRuling(ProInst ProInst);
        bool Transfered(ProInst ProInst);
        bool Transferring(ProInst ProInst);
        bool TurnOvered(ProInst ProInst);
        bool TurnOvering(ProInst ProInst);
    }

    /// <summary>Data actions of a workflow instance; ErrorString says why one answered false.</summary>
    public interface IWorkFlowActInstDataAction
    {
        string ErrorString { get; set; }
        bool EndProcess(ProInst WorkFlowProInst);
        bool PutInStorage(ProInst WorkFlowProInst);
        bool DeleteProcess(ProInst WorkFlowProInst);
    }
}
