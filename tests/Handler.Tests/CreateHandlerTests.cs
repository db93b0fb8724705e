/*
 * Each test runs one create handler the way the platform does around a save, against the shared
 * listener. First it stores a plan for device "D" in the helper's Entities and expects Creating on
 * a second plan for the same device to throw the refusal. Then it expects Creating and Created on
 * a plan for device "E" to return true. Last, it takes the request Created sent and checks the
 * fields built from the plan, its device and its items. Every push must be taken with NextPush
 * inside the same test, or a later test on the listener would read it first.
 */
using System;
using Handler.CreateHandler;
using MesEF;
using Xunit;

namespace Handler.Tests
{
    /// <summary>
    /// Classes in the "panorama" collection share one PanoramaListener and xUnit does not run them
    /// in parallel, so pushes from different tests never mix in its queue.
    /// </summary>
    [Collection("panorama")]
    public class CreateHandlerTests
    {
        /// <summary>
        /// Messages are compared verbatim; the engineering and process handlers of the same kind
        /// (spot check or patrol) are expected to give the same text.
        /// </summary>
        const string SpotRefusal = "该点检设备已经设置点检项目,请到查询页面选择该设备并进行修改!";
        const string PatrolRefusal = "该巡检设备已经设置巡检项目,请到查询页面选择该设备并进行修改!";
        readonly PanoramaListener panorama;

        public CreateHandlerTests(PanoramaListener panorama)
        {
            this.panorama = panorama;
        }

        [Fact]
        public void EngineeringSpotCheckCreateRefusesDuplicateAndPushesPlan()
        {
            var dbh = new Zth.DB.DBHelper();
            // The duplicate check is keyed on the device, not the plan: P0 and P1 differ, but both
            // point at device "D".
            dbh.Entities.YW_GCSBJSDJGC.Add(new YW_GCSBJSDJGC { Id = "P0", GCSB_Id = "D" });
            var handler = Platform.Handler<ICreateHandler>("YW_GCSBJSDJGC", dbh);

            var duplicate = new YW_GCSBJSDJGC { Id = "P1", GCSB_Id = "D" };
            // Assert.Throws matches the exact type, so the handler must throw System.Exception
            // itself, not a subclass.
            Assert.Equal(SpotRefusal, Assert.Throws<Exception>(() => handler.Creating(duplicate)).Message);

            // No plan is stored for device "E", so this one passes. GCSB_BM, the device name and
            // GCSB_GGXH feed DeviceInfo1 below.
            var plan = new YW_GCSBJSDJGC { Id = "P2", GCSB_Id = "E", GCSB_BM = "A1", GCSB_GGXH = "M2", YW_GCSBXX = new YW_GCSBXX { Id = "E", GCSBXX_MC = "泵" } };
            Assert.True(handler.Creating(plan));
            var item = new YW_GCSBJSDJGC_NR { Id = "I1", SFBQJC = true, CKBZ = "正常", SX = "10", SBXJYD = "压力", JC_DJJXLX = new JC_DJJXLX { DJJXLX_MC = "压力类" } };
            // Created is the after-save step that sends the push; its items arrive through the
            // dictionary Platform builds.
            Assert.True(handler.Created(plan, item));

            // NextPush waits for the next recorded request, checks its path and parses the
            // deviceInfo and deviceInfoItem strings into JSON.
            var push = panorama.NextPush("/api/Interface/CreateSpotDevice");
            Assert.Equal("P2", (string)push["sourceId"]);
            Assert.Equal("E", (string)push["deviceId"]);
            Assert.Equal("工程设备类", (string)push["deviceInfo"]["DeviceType"]);
            Assert.Equal("泵", (string)push["deviceInfo"]["DeviceName"]);
            // Code A1, name 泵 and model M2 give "设备编码:A1;设备名称:泵;设备型号:M2;"; each part ends with a
            // semicolon.
            Assert.Equal("设备编码:A1;设备名称:泵;设备型号:M2;", (string)push["deviceInfo"]["DeviceInfo1"]);
            var sent = push["deviceInfoItem"][0];
            Assert.Equal("I1", (string)sent["SourceId"]);
            // For an engineering spot check, ItemName comes from SBXJYD ("压力"), not from the kind
            // name "压力类".
            Assert.Equal("压力", (string)sent["ItemName"]);
            Assert.Equal("压力", (string)sent["ItemDesc"]);
            // CKBZ "正常" plus SX "10" gives "正常;上限:10;". XX is not set, so no lower-limit part
            // follows.
            Assert.Equal("正常;上限:10;", (string)sent["ItemMethod"]);
        }

        [Fact]
        public void EngineeringPatrolCreateRefusesDuplicateAndPushesPlan()
        {
            var dbh = new Zth.DB.DBHelper();
            dbh.Entities.YW_GCSBXJGC.Add(new YW_GCSBXJGC { Id = "P0", GCSB_Id = "D" });
            var handler = Platform.Handler<ICreateHandler>("YW_GCSBXJGC", dbh);

            var duplicate = new YW_GCSBXJGC { Id = "P1", GCSB_Id = "D" };
            Assert.Equal(PatrolRefusal, Assert.Throws<Exception>(() => handler.Creating(duplicate)).Message);

            var plan = new YW_GCSBXJGC { Id = "P2", GCSB_Id = "E", GCSB_BM = "B7", YW_GCSBXX = new YW_GCSBXX { Id = "E", GCSBXX_MC = "空压机" } };
            Assert.True(handler.Creating(plan));
            Assert.True(handler.Created(plan, new YW_GCSBXJGC_NR { Id = "I1", JCNR = "油位" }));

            var push = panorama.NextPush("/api/Interface/CreateInspectionDevice");
            Assert.Equal("P2", (string)push["sourceId"]);
            // GCSB_GGXH is not set here, so the model part is left out of DeviceInfo1.
            Assert.Equal("设备编码:B7;设备名称:空压机;", (string)push["deviceInfo"]["DeviceInfo1"]);
            var sent = push["deviceInfoItem"][0];
            Assert.Equal("油位", (string)sent["ItemName"]);
            Assert.Equal("油位", (string)sent["ItemMethod"]);
            // Patrol items put JCNR in both ItemName and ItemMethod, and the fixed text "检查" in
            // ItemDesc.
            Assert.Equal("检查", (string)sent["ItemDesc"]);
        }

        [Fact]
        public void ProcessSpotCheckCreateRefusesDuplicateAndPushesItemsWithOrWithoutKind()
        {
            var dbh = new Zth.DB.DBHelper();
            dbh.Entities.YW_GYSBJSDJGC.Add(new YW_GYSBJSDJGC { Id = "P0", GYSB_Id = "D" });
            var handler = Platform.Handler<ICreateHandler>("YW_GYSBJSDJGC", dbh);

            var duplicate = new YW_GYSBJSDJGC { Id = "P1", GYSB_Id = "D" };
            Assert.Equal(SpotRefusal, Assert.Throws<Exception>(() => handler.Creating(duplicate)).Message);

            var plan = new YW_GYSBJSDJGC { Id = "P2", GYSB_Id = "E", GYSB_BM = "C3", YW_GYSBTZ = new YW_GYSBTZ { Id = "E", GYSB_MC = "注塑机" } };
            Assert.True(handler.Creating(plan));
            var named = new YW_GYSBJSDJGC_NR { Id = "I1", CKBZ = "正常", SBXJYD = "模温", JC_DJJXLX = new JC_DJJXLX { DJJXLX_MC = "温度" } };
            // This item has no JC_DJJXLX, which checks that a missing kind gives a null ItemName
            // rather than an exception.
            var unnamed = new YW_GYSBJSDJGC_NR { Id = "I2", CKBZ = "清洁", SBXJYD = "料斗" };
            Assert.True(handler.Created(plan, named, unnamed));

            var push = panorama.NextPush("/api/Interface/CreateSpotDevice");
            Assert.Equal("工艺设备类", (string)push["deviceInfo"]["DeviceType"]);
            Assert.Equal("设备编码:C3;设备名称:注塑机;", (string)push["deviceInfo"]["DeviceInfo1"]);
            // For a process spot check, ItemName is the kind name (DJJXLX_MC) and ItemDesc is
            // SBXJYD. The engineering handler differs here.
            Assert.Equal("温度", (string)push["deviceInfoItem"][0]["ItemName"]);
            Assert.Equal("模温", (string)push["deviceInfoItem"][0]["ItemDesc"]);
            Assert.Null((string)push["deviceInfoItem"][1]["ItemName"]);
            Assert.Equal("料斗", (string)push["deviceInfoItem"][1]["ItemDesc"]);
        }

        [Fact]
        public void ProcessPatrolCreateRefusesDuplicateAndPushesPlan()
        {
            var dbh = new Zth.DB.DBHelper();
            dbh.Entities.YW_GYSBXJGC.Add(new YW_GYSBXJGC { Id = "P0", GYSB_Id = "D" });
            var handler = Platform.Handler<ICreateHandler>("YW_GYSBXJGC", dbh);

            var duplicate = new YW_GYSBXJGC { Id = "P1", GYSB_Id = "D" };
            Assert.Equal(PatrolRefusal, Assert.Throws<Exception>(() => handler.Creating(duplicate)).Message);

            var plan = new YW_GYSBXJGC { Id = "P2", GYSB_Id = "E", GYSB_BM = "D4", GYSB_GGXH = "H1", YW_GYSBTZ = new YW_GYSBTZ { Id = "E", GYSB_MC = "烘箱" } };
            Assert.True(handler.Creating(plan));
            Assert.True(handler.Created(plan, new YW_GYSBXJGC_NR { Id = "I1", JCNR = "门封" }));

            var push = panorama.NextPush("/api/Interface/CreateInspectionDevice");
            Assert.Equal("E", (string)push["deviceId"]);
            // With GYSB_GGXH "H1" set, the model part appears, unlike the process spot-check case
            // above.
            Assert.Equal("设备编码:D4;设备名称:烘箱;设备型号:H1;", (string)push["deviceInfo"]["DeviceInfo1"]);
            Assert.Equal("门封", (string)push["deviceInfoItem"][0]["ItemMethod"]);
            Assert.Equal("检查", (string)push["deviceInfoItem"][0]["ItemDesc"]);
        }
    }
}
