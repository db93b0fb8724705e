using System;
using System.Collections.Generic;
using Handler;
using Handler_YH.CreateHandler;
using MesEF;
using Xunit;

namespace Handler.Tests
{
    public class CreateHandlerTests
    {
        [Fact]
        public void SpotCheckCreateRefusesSecondPlanForDevice()
        {
            var dbh = new Zth.DB.DBHelper();
            dbh.Entities.YW_GCSBJSDJGC.Add(new YW_GCSBJSDJGC { Id = "P1", GCSB_Id = "D" });
            var handler = new YW_GCSBJSDJGC_Create { Context = new HandlerContext() };
            handler.Context.Context["dbh"] = dbh;

            var duplicate = new YW_GCSBJSDJGC { Id = "P2", GCSB_Id = "D" };
            var ex = Assert.Throws<Exception>(() => handler.CreatingHandle(typeof(YW_GCSBJSDJGC), new List<object> { duplicate }, duplicate, null, "u"));
            Assert.Equal("该点检设备已经设置点检项目,请到查询页面选择该设备并进行修改!", ex.Message);

            var other = new YW_GCSBJSDJGC { Id = "P3", GCSB_Id = "E" };
            Assert.True(handler.CreatingHandle(typeof(YW_GCSBJSDJGC), new List<object> { other }, other, null, "u"));
        }
    }
}
