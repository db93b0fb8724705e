/*
 * Tests the update handlers for four plan tables, and every test follows the same script. It seeds
 * plans, a device record and content items through a DBHelper, then resolves the handler by table
 * name through Platform.Handler. It checks that Updating throws for a device change and that
 * Updating and Updated both return true for an edit that keeps the device. Finally it inspects the
 * push that PanoramaListener recorded on the endpoint for that plan kind. The listener is shared
 * through the "panorama" collection, so each test reads the next push for its own path.
 */
using System;
using Handler.UpdateHandler;
using MesEF;
using Xunit;

namespace Handler.Tests
{
    /// <summary>
    /// Each store holds plan P1 on device D1 and plan P2 on D2: moving P1 onto D2 is refused, and
    /// after a save of P1 the handler pushes the items stored under P1.
    /// </summary>
    [Collection("panorama")]
    public class UpdateHandlerTests
    {
        readonly PanoramaListener panorama;

        /// <summary>
        /// xUnit injects the PanoramaListener instance owned by the "panorama" collection fixture.
        /// </summary>
        public UpdateHandlerTests(PanoramaListener panorama)
        {
            this.panorama = panorama;
        }

        [Fact]
        public void EngineeringSpotCheckUpdateRefusesMoveAndPushesStoredItems()
        {
            var dbh = new Zth.DB.DBHelper();
            var plan = new YW_GCSBJSDJGC { Id = "P1", GCSB_Id = "D1", GCSB_BM = "A1" };
            dbh.Entities.YW_GCSBJSDJGC.Add(plan);
            dbh.Entities.YW_GCSBJSDJGC.Add(new YW_GCSBJSDJGC { Id = "P2", GCSB_Id = "D2" });
            dbh.Entities.YW_GCSBXX.Add(new YW_GCSBXX { Id = "D1", GCSBXX_MC = "泵" });
            // I1 belongs to P1. I9 belongs to P2, and Assert.Single below proves that it stays out
            // of P1's push.
            dbh.Entities.YW_GCSBJSDJGC_NR.Add(new YW_GCSBJSDJGC_NR { Id = "I1", GCSBJCJCGC_Id = "P1", CKBZ = "目测", XX = "2", SBXJYD = "温度" });
            dbh.Entities.YW_GCSBJSDJGC_NR.Add(new YW_GCSBJSDJGC_NR { Id = "I9", GCSBJCJCGC_Id = "P2" });
            var handler = Platform.Handler<IUpdateHandler>("YW_GCSBJSDJGC", dbh);

            // Same Id P1 but pointing at D2, a device that already holds plan P2.
            // Assert.Throws<Exception> matches the exact type, so a subclass of Exception would
            // fail the test.
            var moved = new YW_GCSBJSDJGC { Id = "P1", GCSB_Id = "D2" };
            Assert.Equal("该点检设备已经设置巡检项目,请到查询页面选择该设备并进行修改!", Assert.Throws<Exception>(() => handler.Updating(moved)).Message);

            // Keeps device D1 and adds GCSB_GGXH "M3", which should add a model segment to the
            // device text.
            var edited = new YW_GCSBJSDJGC { Id = "P1", GCSB_Id = "D1", GCSB_BM = "A1", GCSB_GGXH = "M3" };
            Assert.True(handler.Updating(edited));
            Assert.True(handler.Updated(edited));

            var push = panorama.NextPush("/api/Interface/UpdateSpotDevice");
            Assert.Equal("P1", (string)push["sourceId"]);
            // Traced from the seed: A1 from GCSB_BM, 泵 from D1's GCSBXX_MC, then M3 from the
            // edited GCSB_GGXH. Each labelled segment ends with ';'.
            Assert.Equal("设备编码:A1;设备名称:泵;设备型号:M3;", (string)push["deviceInfo"]["DeviceInfo1"]);
            Assert.Single(push["deviceInfoItem"]);
            Assert.Equal("I1", (string)push["deviceInfoItem"][0]["SourceId"]);
            Assert.Equal("温度", (string)push["deviceInfoItem"][0]["ItemName"]);
            // Combines CKBZ "目测" with XX "2"; in this push, SBXJYD "温度" became ItemName.
            Assert.Equal("目测下限:2;", (string)push["deviceInfoItem"][0]["ItemMethod"]);
        }

        [Fact]
        public void EngineeringPatrolUpdateRefusesMoveAndPushesStoredItems()
        {
            var dbh = new Zth.DB.DBHelper();
            dbh.Entities.YW_GCSBXJGC.Add(new YW_GCSBXJGC { Id = "P1", GCSB_Id = "D1", GCSB_BM = "B7" });
            dbh.Entities.YW_GCSBXJGC.Add(new YW_GCSBXJGC { Id = "P2", GCSB_Id = "D2" });
            dbh.Entities.YW_GCSBXX.Add(new YW_GCSBXX { Id = "D1", GCSBXX_MC = "空压机" });
            dbh.Entities.YW_GCSBXJGC_NR.Add(new YW_GCSBXJGC_NR { Id = "I1", GCSBXJGC_Id = "P1", JCNR = "皮带" });
            dbh.Entities.YW_GCSBXJGC_NR.Add(new YW_GCSBXJGC_NR { Id = "I9", GCSBXJGC_Id = "P2" });
            var handler = Platform.Handler<IUpdateHandler>("YW_GCSBXJGC", dbh);

            var moved = new YW_GCSBXJGC { Id = "P1", GCSB_Id = "D2" };
            Assert.Equal("该巡检设备已经设置巡检项目,请到查询页面选择该设备并进行修改!", Assert.Throws<Exception>(() => handler.Updating(moved)).Message);

            // Unlike the first test, no GGXH value is set, so DeviceInfo1 below carries only the
            // code and name segments.
            var edited = new YW_GCSBXJGC { Id = "P1", GCSB_Id = "D1", GCSB_BM = "B7" };
            Assert.True(handler.Updating(edited));
            Assert.True(handler.Updated(edited));

            var push = panorama.NextPush("/api/Interface/UpdateInspectionDevice");
            Assert.Equal("设备编码:B7;设备名称:空压机;", (string)push["deviceInfo"]["DeviceInfo1"]);
            Assert.Single(push["deviceInfoItem"]);
            // ItemName is the fixed "观察", not a seeded value, while JCNR "皮带" surfaces as
            // ItemMethod.
            Assert.Equal("观察", (string)push["deviceInfoItem"][0]["ItemName"]);
            Assert.Equal("皮带", (string)push["deviceInfoItem"][0]["ItemMethod"]);
        }

        [Fact]
        public void ProcessSpotCheckUpdateRefusesMoveAndPushesStoredItems()
        {
            var dbh = new Zth.DB.DBHelper();
            dbh.Entities.YW_GYSBJSDJGC.Add(new YW_GYSBJSDJGC { Id = "P1", GYSB_Id = "D1", GYSB_BM = "C3" });
            dbh.Entities.YW_GYSBJSDJGC.Add(new YW_GYSBJSDJGC { Id = "P2", GYSB_Id = "D2" });
            dbh.Entities.YW_GYSBTZ.Add(new YW_GYSBTZ { Id = "D1", GYSB_MC = "注塑机" });
            // The item links a JC_DJJXLX whose DJJXLX_MC should become ItemName. SBXJYD "模温" is
            // expected in ItemDesc, unlike the engineering spot check, which put SBXJYD in
            // ItemName.
            dbh.Entities.YW_GYSBJSDJGC_NR.Add(new YW_GYSBJSDJGC_NR { Id = "I1", GYSBJCJCGC_Id = "P1", CKBZ = "正常", SBXJYD = "模温", JC_DJJXLX = new JC_DJJXLX { DJJXLX_MC = "温度" } });
            dbh.Entities.YW_GYSBJSDJGC_NR.Add(new YW_GYSBJSDJGC_NR { Id = "I9", GYSBJCJCGC_Id = "P2" });
            var handler = Platform.Handler<IUpdateHandler>("YW_GYSBJSDJGC", dbh);

            var moved = new YW_GYSBJSDJGC { Id = "P1", GYSB_Id = "D2" };
            // Expects the same refusal message as the engineering spot-check handler.
            Assert.Equal("该点检设备已经设置巡检项目,请到查询页面选择该设备并进行修改!", Assert.Throws<Exception>(() => handler.Updating(moved)).Message);

            var edited = new YW_GYSBJSDJGC { Id = "P1", GYSB_Id = "D1", GYSB_BM = "C3" };
            Assert.True(handler.Updating(edited));
            Assert.True(handler.Updated(edited));

            var push = panorama.NextPush("/api/Interface/UpdateSpotDevice");
            // This is the only test that asserts DeviceType.
            Assert.Equal("工艺设备类", (string)push["deviceInfo"]["DeviceType"]);
            Assert.Equal("设备编码:C3;设备名称:注塑机;", (string)push["deviceInfo"]["DeviceInfo1"]);
            Assert.Single(push["deviceInfoItem"]);
            Assert.Equal("温度", (string)push["deviceInfoItem"][0]["ItemName"]);
            Assert.Equal("模温", (string)push["deviceInfoItem"][0]["ItemDesc"]);
        }

        [Fact]
        public void ProcessPatrolUpdateRefusesMoveAndPushesStoredItems()
        {
            var dbh = new Zth.DB.DBHelper();
            dbh.Entities.YW_GYSBXJGC.Add(new YW_GYSBXJGC { Id = "P1", GYSB_Id = "D1", GYSB_BM = "D4" });
            dbh.Entities.YW_GYSBXJGC.Add(new YW_GYSBXJGC { Id = "P2", GYSB_Id = "D2" });
            dbh.Entities.YW_GYSBTZ.Add(new YW_GYSBTZ { Id = "D1", GYSB_MC = "烘箱" });
            dbh.Entities.YW_GYSBXJGC_NR.Add(new YW_GYSBXJGC_NR { Id = "I1", GYSBXJGC_Id = "P1", JCNR = "风机" });
            dbh.Entities.YW_GYSBXJGC_NR.Add(new YW_GYSBXJGC_NR { Id = "I9", GYSBXJGC_Id = "P2" });
            var handler = Platform.Handler<IUpdateHandler>("YW_GYSBXJGC", dbh);

            var moved = new YW_GYSBXJGC { Id = "P1", GYSB_Id = "D2" };
            // Expects the same refusal message as the engineering patrol handler.
            Assert.Equal("该巡检设备已经设置巡检项目,请到查询页面选择该设备并进行修改!", Assert.Throws<Exception>(() => handler.Updating(moved)).Message);

            var edited = new YW_GYSBXJGC { Id = "P1", GYSB_Id = "D1", GYSB_BM = "D4", GYSB_GGXH = "H1" };
            Assert.True(handler.Updating(edited));
            Assert.True(handler.Updated(edited));

            var push = panorama.NextPush("/api/Interface/UpdateInspectionDevice");
            // GYSB_GGXH "H1" from the edited record adds the model segment.
            Assert.Equal("设备编码:D4;设备名称:烘箱;设备型号:H1;", (string)push["deviceInfo"]["DeviceInfo1"]);
            Assert.Single(push["deviceInfoItem"]);
            Assert.Equal("风机", (string)push["deviceInfoItem"][0]["ItemMethod"]);
            // Compared with the engineering patrol push, the fixed "观察" appears here as ItemDesc
            // instead of ItemName.
            Assert.Equal("观察", (string)push["deviceInfoItem"][0]["ItemDesc"]);
        }
    }
}
