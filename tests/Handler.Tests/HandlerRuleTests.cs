/*
 * Checks the item rules shared by all eight handlers by sending the same items through each one.
 * Push builds a plan for device "RD" from JSON and turns each item into the entity's _NR type. A
 * create handler gets the items directly through Created. An update handler gets none through
 * Updated, so Push first stores them in the helper's _NR set under plan id "R1". Push then reads
 * the next request from the listener and returns its parsed deviceInfoItem array.
 */
using System;
using System.Linq;
using Handler.CreateHandler;
using Handler.UpdateHandler;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Handler.Tests
{
    /// <summary>The rules every handler applies to the items it pushes, run through each handler.</summary>
    [Collection("panorama")]
    public class HandlerRuleTests
    {
        readonly PanoramaListener panorama;

        public HandlerRuleTests(PanoramaListener panorama)
        {
            this.panorama = panorama;
        }

        /// <summary>The eight handlers: each plan type, created (true) and updated (false).</summary>
        public static readonly TheoryData<string, bool> EveryHandler = new TheoryData<string, bool>
        {
            { "YW_GCSBJSDJGC", true }, { "YW_GCSBXJGC", true }, { "YW_GYSBJSDJGC", true }, { "YW_GYSBXJGC", true },
            { "YW_GCSBJSDJGC", false }, { "YW_GCSBXJGC", false }, { "YW_GYSBJSDJGC", false }, { "YW_GYSBXJGC", false }
        };

        /// <summary>Runs the after-save step of one handler on a plan with these items and returns the items pushed.</summary>
        JArray Push(string entity, bool create, params JObject[] items)
        {
            // The "YW_GC" prefix picks the engineering key and navigation names; every other
            // entity uses the process ones.
            bool engineering = entity.StartsWith("YW_GC");
            var plan = new JObject
            {
                ["Id"] = "R1",
                [engineering ? "GCSB_Id" : "GYSB_Id"] = "RD",
                [engineering ? "YW_GCSBXX" : "YW_GYSBTZ"] = new JObject { ["Id"] = "RD" }
            }.ToObject(Platform.MesType(entity));
            // ToObject maps JSON names onto the MesEF type's properties, so the keys used in the
            // tests must match those property names.
            Type itemType = Platform.MesType(entity + "_NR");
            object[] rows = items.Select(i => i.ToObject(itemType)).ToArray();
            var dbh = new Zth.DB.DBHelper();
            if (create)
            {
                Platform.Handler<ICreateHandler>(entity, dbh).Created(plan, rows);
            }
            else
            {
                // The foreign key is taken to be the one property, other than Id, whose name ends
                // in "_Id". Single throws if the item type has none or more than one.
                var foreignKey = itemType.GetProperties().Single(p => p.Name != "Id" && p.Name.EndsWith("_Id"));
                // Reads the Entities property named entity + "_NR" through reflection and treats
                // it as an IList so rows of any type can be added.
                var stored = (System.Collections.IList)dbh.Entities.GetType().GetProperty(entity + "_NR").GetValue(dbh.Entities);
                foreach (object row in rows)
                {
                    // "R1" is the plan's Id, so the update handler can find these rows by plan.
                    foreignKey.SetValue(row, "R1");
                    stored.Add(row);
                }
                // Updated passes an empty item list, so any pushed items can only come from the
                // rows stored above.
                Platform.Handler<IUpdateHandler>(entity, dbh).Updated(plan);
            }
            // Next is used, not NextPush, so the path is not checked here; only deviceInfoItem is
            // parsed.
            var echo = panorama.Next();
            return JArray.Parse((string)JObject.Parse(echo.Body)["deviceInfoItem"]);
        }

        [Theory]
        [MemberData(nameof(EveryHandler))]
        public void ShiftListAndItemTypeFollowTheFlags(string entity, bool create)
        {
            JArray items = Push(entity, create,
                new JObject { ["SFJJBJC"] = true, ["SFBHJC"] = true, ["SFBZJC"] = true, ["SFBQJC"] = true, ["JC_ItemType"] = new JObject { ["Remarks"] = "sz" } },
                new JObject { ["SFBZJC"] = true, ["SFJJBJC"] = true, ["SFBQJC"] = false },
                new JObject { ["SFBHJC"] = true },
                new JObject { ["SFBQJC"] = false });

            // Flags always appear in the order 班前, 班中, 班后, 交接班, whatever order the JSON has. Item
            // 2 gives "班中,交接班", because SFBQJC false is left out. Item 4 has no true flag, so it
            // becomes "其他".
            Assert.Equal(new[] { "班前,班中,班后,交接班", "班中,交接班", "班后", "其他" }, items.Select(i => (string)i["CategoryType"]));
            // ItemType is JC_ItemType.Remarks when present ("sz"); otherwise it is "dx".
            Assert.Equal(new[] { "sz", "dx", "dx", "dx" }, items.Select(i => (string)i["ItemType"]));
        }

        [Theory]
        [InlineData("YW_GCSBJSDJGC", true)]
        [InlineData("YW_GYSBJSDJGC", true)]
        [InlineData("YW_GCSBJSDJGC", false)]
        [InlineData("YW_GYSBJSDJGC", false)]
        public void SpotCheckLimitsFollowTheStandard(string entity, bool create)
        {
            JArray items = Push(entity, create,
                new JObject { ["CKBZ"] = "正常", ["SX"] = "10", ["XX"] = "2" },
                new JObject { ["CKBZ"] = "正常", ["XX"] = "2" },
                new JObject { ["CKBZ"] = "目测" });

            // SX 10 and XX 2 give "正常;上限:10;下限:2;". With only XX, no semicolon follows CKBZ,
            // giving "正常下限:2;". With neither limit, CKBZ stands alone.
            Assert.Equal(new[] { "正常;上限:10;下限:2;", "正常下限:2;", "目测" }, items.Select(i => (string)i["ItemMethod"]));
        }

        [Theory]
        [MemberData(nameof(EveryHandler))]
        public void BeforeSaveWithoutDbhIsRefused(string entity, bool create)
        {
            // Passing null to Platform.Handler leaves the "dbh" key out of the context, and the
            // before-save step is expected to refuse with a message that names the helper type.
            object plan = Activator.CreateInstance(Platform.MesType(entity));
            Exception ex = create
                ? Assert.Throws<Exception>(() => Platform.Handler<ICreateHandler>(entity, null).Creating(plan))
                : Assert.Throws<Exception>(() => Platform.Handler<IUpdateHandler>(entity, null).Updating(plan));
            Assert.Contains("缺少[Zth.DB.DBHelper]实例", ex.Message);
        }
    }
}
