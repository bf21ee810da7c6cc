using System;
using System.Configuration;
using MySqlConnector;
using SuperMap.RealEstate.WorkFlow.Instance.Business;
using Xunit;

// The tests share the database's tables, each on a transaction of its own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SuperMap.RealEstate.Seller.Plugins.Tests
{
    /// <summary>
    /// One transaction a test, as the host gives it, rolled back at the end. Rows are staged with
    /// plain SQL, their values as parameters.
    /// </summary>
    public abstract class CaseTest : IDisposable
    {
        protected const decimal CaseId = 9001, ProInstId = 9101;
        readonly MySqlConnection _Connection;
        readonly MySqlTransaction _Transaction;

        protected CaseTest()
        {
            _Connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["Seller"].ConnectionString);
            _Connection.Open();
            _Transaction = _Connection.BeginTransaction();
        }

        public void Dispose()
        {
            _Transaction.Rollback();
            _Connection.Dispose();
        }

        protected ProInst WorkFlow(int Type, decimal Id = ProInstId) =>
            new ProInst(_Transaction) { ProInst_ID = Id, Operation_Type_BaseValue = Type };

        /// <summary>The case record of ProInstId and its change list, naming commodities.</summary>
        protected void StageCase(params decimal[] CommodityIds)
        {
            Insert("SELLER_RUNNING.T_SELLERPROINST", CaseId, ProInstId);
            foreach (decimal id in CommodityIds)
                Insert("SELLER_RUNNING.T_MODIFYFROMSTORAGE", CaseId, "T_SELLERCOMMODITY", id.ToString());
        }

        /// <summary>A row with a value for every column, in the table's order.</summary>
        protected void Insert(string Table, params object[] Values)
        {
            string[] names = new string[Values.Length];
            for (int i = 0; i < names.Length; i++) names[i] = "@p" + i;
            Command("INSERT INTO " + Table + " VALUES (" + string.Join(",", names) + ")", Values).ExecuteNonQuery();
        }

        protected long Count(string Table, string Where, params object[] Values) =>
            Convert.ToInt64(Command("SELECT COUNT(*) FROM " + Table + " WHERE " + Where, Values).ExecuteScalar());

        protected object Value(string Sql, params object[] Values) => Command(Sql, Values).ExecuteScalar();

        /// <summary>A note of the form "&lt;now&gt;:Note".</summary>
        protected static void AssertDatedNote(string Note, object Desc)
        {
            string desc = Assert.IsType<string>(Desc);
            Assert.EndsWith(":" + Note, desc);
            AssertNow(DateTime.Parse(desc.Substring(0, desc.Length - Note.Length - 1)));
        }

        protected static void AssertNow(object Time) =>
            Assert.InRange(Assert.IsType<DateTime>(Time), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

        MySqlCommand Command(string Sql, object[] Values)
        {
            MySqlCommand command = new MySqlCommand(Sql, _Connection, _Transaction);
            for (int i = 0; i < Values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, Values[i] ?? DBNull.Value);
            return command;
        }
    }
}
