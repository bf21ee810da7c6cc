/*
 * Tests the end and delete actions, the lookup of a case by workflow instance, the events that
 * need no case, and the failures shared by every action. Each test stages rows with plain SQL on
 * its own transaction from CaseTest, which is rolled back afterwards. The theory data crosses
 * every operation type with the actions, so a value added to the enum must be added to Types to be
 * covered. The last test reaches each handler by reflection, by the class name ProInst_ plus the
 * type, and reads its error text back from the argument array.
 */
using System;
using SuperMap.RealEstate.WorkFlow.Instance.Business;
using Xunit;

namespace SuperMap.RealEstate.Seller.Plugins.Tests
{
    /// <summary>
    /// EndProcess and DeleteProcess, the other events, the lookup of a case, and the checks that the
    /// actions share.
    /// </summary>
    public class ProcessTests : CaseTest
    {
        /// <summary>
        /// The values of SellerProinstBaseValueEnum, written out as numbers.
        /// </summary>
        static readonly int[] Types = { 500100, 500200, 500210, 500220, 500300 };

        /// <summary>
        /// Two actions by five types: ten cases.
        /// </summary>
        public static TheoryData<string, int> ActionsAndTypes()
        {
            TheoryData<string, int> data = new TheoryData<string, int>();
            foreach (string action in new[] { "EndProcess", "DeleteProcess" })
                foreach (int type in Types)
                    data.Add(action, type);
            return data;
        }

        /// <summary>
        /// Any name but the first two falls through to DeleteProcess.
        /// </summary>
        static bool Call(SellerProinst Plugin, string Action, ProInst WorkFlowProInst) => Action switch
        {
            "PutInStorage" => Plugin.PutInStorage(WorkFlowProInst),
            "EndProcess" => Plugin.EndProcess(WorkFlowProInst),
            _ => Plugin.DeleteProcess(WorkFlowProInst),
        };

        [Theory]
        [MemberData(nameof(ActionsAndTypes))]
        public void EndOrDelete_RemovesTheCasesRunningRows(string Action, int Type)
        {
            // Case 9001 lists commodity 9021 and multi-goods row 9041; commodity 9022 belongs to
            // case 9002 and must survive.
            StageCase(9021);
            Insert("SELLER_RUNNING.T_MODIFYFROMSTORAGE", CaseId, "T_RTCOMMODITY_MULTI", "9041");
            Insert("SELLER_RUNNING.T_APPROVED", 9011, CaseId);
            Insert("SELLER_RUNNING.T_SELLERCOMMODITY", 9021, 1, "矿泉水", "6901", null, null, null, null, null);
            Insert("SELLER_RUNNING.T_ROLEPRICE", 9031, 9021, "1000", 1, "C1", 1, 1, 1, 1, 1, 1, 1, 1, 1, null);
            Insert("SELLER_RUNNING.T_SELLERBARCODE", 9021, "6901");
            Insert("SELLER_RUNNING.T_RTCOMMODITY_MULTI", 9041, 9021);
            Insert("SELLER_RUNNING.T_SELLERCOMMODITY", 9022, 1, "另一案", "6902", null, null, null, null, null);
            Insert("SELLER_RUNNING.T_MODIFYFROMSTORAGE", 9002, "T_SELLERCOMMODITY", "9022");
            SellerProinst plugin = new SellerProinst();

            Assert.True(Call(plugin, Action, WorkFlow(Type)));

            // Success leaves ErrorString empty, not null.
            Assert.Equal("", plugin.ErrorString);
            Assert.Equal(0, Count("SELLER_RUNNING.T_SELLERPROINST", "SELLERPROINST_ID = @p0", CaseId));
            Assert.Equal(0, Count("SELLER_RUNNING.T_APPROVED", "SELLERPROINST_ID = @p0", CaseId));
            Assert.Equal(0, Count("SELLER_RUNNING.T_MODIFYFROMSTORAGE", "SELLERPROINST_ID = @p0", CaseId));
            Assert.Equal(0, Count("SELLER_RUNNING.T_SELLERCOMMODITY", "SELLERCOMMODITY_ID = @p0", 9021));
            Assert.Equal(0, Count("SELLER_RUNNING.T_ROLEPRICE", "SELLERCOMMODITY_ID = @p0", 9021));
            Assert.Equal(0, Count("SELLER_RUNNING.T_SELLERBARCODE", "SELLERCOMMODITY_ID = @p0", 9021));
            // Only the listing and commodity-change handlers have multi-goods rows.
            Assert.Equal(Type == 500100 || Type == 500300 ? 0 : 1, Count("SELLER_RUNNING.T_RTCOMMODITY_MULTI", "RTCOMMODITY_MULTI_ID = @p0", 9041));
            // The other case's commodity remains: deletion keeps to this case's change list.
            Assert.Equal(1, Count("SELLER_RUNNING.T_SELLERCOMMODITY", "SELLERCOMMODITY_ID = @p0", 9022));
        }

        [Fact]
        public void GetPropertyProinst_FindsTheCaseByProInstId()
        {
            // Case 9001 for instance 9101 and case 9002 for 9102, so the lookup must filter on
            // ProInst_ID rather than take the first row.
            StageCase();
            Insert("SELLER_RUNNING.T_SELLERPROINST", 9002, 9102);

            // Type 0 matches no handler: the lookup does not depend on the type.
            Assert.Equal(CaseId, ProInstHelper.GetPropertyProinst(WorkFlow(0)).SELLERPROINST_ID);
            Assert.Equal(9002m, new SellerProinst().GetPropertyProinst(WorkFlow(0, 9102)).SELLERPROINST_ID);
        }

        [Fact]
        public void GetPropertyProinst_ThrowsWithoutACase()
        {
            // With nothing staged, the helper and the plug-in method both throw a plain Exception
            // with the same message.
            Assert.Equal("无法获取ProInst实例对象！", Assert.Throws<Exception>(() => ProInstHelper.GetPropertyProinst(WorkFlow(500100))).Message);
            Assert.Equal("无法获取ProInst实例对象！", Assert.Throws<Exception>(() => new SellerProinst().GetPropertyProinst(WorkFlow(500100))).Message);
        }

        [Theory]
        [InlineData("PutInStorage")]
        [InlineData("EndProcess")]
        [InlineData("DeleteProcess")]
        public void Actions_ThrowForAnUnknownType(string Action)
        {
            StageCase();

            // 999999 has no handler; each action throws rather than answering false.
            Assert.Equal("Plugins尚未配置", Assert.Throws<Exception>(() => Call(new SellerProinst(), Action, WorkFlow(999999))).Message);
        }

        [Fact]
        public void OtherEvents_AnswerTrue()
        {
            SellerProinst plugin = new SellerProinst();
            // Nothing is staged: these events answer true without a case.
            ProInst instance = WorkFlow(500100);

            Assert.True(plugin.OverRuled(instance));
            Assert.True(plugin.OverRuling(instance));
            Assert.True(plugin.Transfered(instance));
            Assert.True(plugin.Transferring(instance));
            Assert.True(plugin.TurnOvered(instance));
            Assert.True(plugin.TurnOvering(instance));
        }

        /// <summary>
        /// Five types by three methods: fifteen cases.
        /// </summary>
        public static TheoryData<int, string> TypesAndMethods()
        {
            TheoryData<int, string> data = new TheoryData<int, string>();
            foreach (int type in Types)
                foreach (string method in new[] { "PutInStorage", "EndProcess", "DeleteProcess" })
                    data.Add(type, method);
            return data;
        }

        [Theory]
        [MemberData(nameof(TypesAndMethods))]
        public void Handlers_AnswerFalseWithoutACase(int Type, string Method)
        {
            // Type 500100 resolves to the class ProInst_500100 in the plug-in's assembly.
            Type handlerType = typeof(SellerProinst).Assembly.GetType("SuperMap.RealEstate.Seller.Plugins.ProInst_" + Type);
            // Each handler is built with one argument, here null.
            object handler = Activator.CreateInstance(handlerType, new object[] { null });
            // The second slot takes the handler's error text; Invoke writes a by-reference
            // argument back into this array.
            object[] arguments = { WorkFlow(Type), null };

            Assert.False((bool)handlerType.GetMethod(Method).Invoke(handler, arguments));
            // Without a case the handler answers false with this message, where GetPropertyProinst
            // throws.
            Assert.Equal("当前流程不存在", arguments[1]);
        }
    }
}
