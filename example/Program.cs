// The host's part, and no more: one call of the plug-in on one transaction, as the workflow
// engine makes it. Usage: <action> <ProInst_ID> <Operation_Type_BaseValue>
using System;
using System.Configuration;
using MySqlConnector;
using SuperMap.RealEstate.Seller.Plugins;
using SuperMap.RealEstate.WorkFlow.Instance.Business;

// Any argument count other than three exits with code 2 before a connection is opened.
if (args.Length != 3)
{
    Console.Error.WriteLine("usage: <action> <ProInst_ID> <Operation_Type_BaseValue>");
    return 2;
}
SellerProinst plugin = new SellerProinst();
// An unknown action name maps to null, which the check below turns into exit code 2.
Func<ProInst, bool> action = args[0] switch
{
    "PutInStorage" => plugin.PutInStorage,
    "EndProcess" => plugin.EndProcess,
    "DeleteProcess" => plugin.DeleteProcess,
    "OverRuled" => plugin.OverRuled,
    "OverRuling" => plugin.OverRuling,
    "Transfered" => plugin.Transfered,
    "Transferring" => plugin.Transferring,
    "TurnOvered" => plugin.TurnOvered,
    "TurnOvering" => plugin.TurnOvering,
    _ => null,
};
if (action == null)
{
    Console.Error.WriteLine("unknown action: " + args[0]);
    return 2;
}

using MySqlConnection connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["Seller"].ConnectionString);
connection.Open();
using MySqlTransaction transaction = connection.BeginTransaction();
// A non-numeric second or third argument throws here, outside the try below, so the catch's
// message and exit code 1 are not reached.
ProInst proInst = new ProInst(transaction) { ProInst_ID = decimal.Parse(args[1]), Operation_Type_BaseValue = int.Parse(args[2]) };
bool answer;
try
{
    answer = action(proInst);
}
catch (Exception exception)
{
    // An exception from the plug-in undoes all its work on this transaction and exits with code 1.
    transaction.Rollback();
    Console.WriteLine(exception.Message);
    return 1;
}
// True commits and exits 0; false rolls back and exits 1, so a refused step leaves nothing changed
// by this run.
if (answer)
    transaction.Commit();
else
    transaction.Rollback();
Console.WriteLine(answer);
// ErrorString carries the plug-in's reason for a false answer.
if (!string.IsNullOrEmpty(plugin.ErrorString))
    Console.WriteLine(plugin.ErrorString);
return answer ? 0 : 1;
