// Start of the Handler_YH plug-in: does the MES platform's part around a save and no more. It
// finds the handlers by their HandlerAttribute, gives them their context and calls them before and
// after each save read from the input file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Handler;
using Handler.Attribute;
using Handler.CreateHandler;
using Handler.UpdateHandler;
using Newtonsoft.Json.Linq;

namespace HandlerHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // No byte order mark is written ahead of the output.
            Console.OutputEncoding = new UTF8Encoding(false);
            JObject input = JObject.Parse(File.ReadAllText(args[0], Encoding.UTF8));
            var dbh = new Zth.DB.DBHelper();
            // Ledgers load before any save, since saves look devices up in them by Id; a ledger
            // absent from the input stays empty.
            foreach (string ledger in new[] { "YW_GCSBXX", "YW_GYSBTZ" })
            {
                foreach (JToken row in (JArray)input[ledger] ?? new JArray())
                {
                    // Each JSON row becomes the MesEF class named like the ledger and joins the
                    // MesEntities list of that name.
                    EntitySet(dbh, ledger).Add(row.ToObject(EntityType(ledger)));
                }
            }
            Assembly plugin = Assembly.Load("Handler_YH");
            // Saves share one dbh and run in input order, so later saves see what earlier ones
            // stored.
            foreach (JObject save in input["Saves"])
            {
                Save(plugin, dbh, save);
            }
        }

        static Type EntityType(string name)
        {
            // Throws for a name with no MesEF class rather than returning null.
            return typeof(Zth.DB.DBHelper).Assembly.GetType("MesEF." + name, true);
        }

        static IList EntitySet(Zth.DB.DBHelper dbh, string name)
        {
            return (IList)dbh.Entities.GetType().GetProperty(name).GetValue(dbh.Entities);
        }

        /// <summary>
        /// Order: before-handlers, then storing, then after-handlers; an exception from a
        /// before-handler stops the save before anything is stored.
        /// </summary>
        static void Save(Assembly plugin, Zth.DB.DBHelper dbh, JObject save)
        {
            string name = (string)save["Type"];
            // Any other Op, or none, runs as an update.
            bool create = (string)save["Op"] == "create";
            // For example, YW_GCSBXJGC has items of type YW_GCSBXJGC_NR.
            Type planType = EntityType(name), itemType = EntityType(name + "_NR");
            object plan = save["Plan"].ToObject(planType);
            IList<object> items = ((JArray)save["Items"] ?? new JArray()).Select(i => i.ToObject(itemType)).ToList();
            var datas = new List<object> { plan };
            var allDatas = new Dictionary<Type, IList<object>> { { planType, datas }, { itemType, items } };
            PropertyInfo id = planType.GetProperty("Id");
            string planId = (string)id.GetValue(plan);
            Console.WriteLine((create ? "create " : "update ") + name + " " + planId);

            // A class is picked once if any of its HandlerAttributes names this type and it
            // implements the operation's interface; the stable OrderBy keeps equal Orders in
            // GetTypes order.
            List<IHandler> handlers = plugin.GetTypes()
                .Where(t => t.GetCustomAttributes<HandlerAttribute>().Any(a => a.For == name))
                .Where(t => create ? typeof(ICreateHandler).IsAssignableFrom(t) : typeof(IUpdateHandler).IsAssignableFrom(t))
                .Select(t => (IHandler)Activator.CreateInstance(t))
                .OrderBy(h => h.Order).ToList();
            foreach (IHandler handler in handlers)
            {
                // Each handler gets its own context, all holding the same dbh.
                handler.Context = new HandlerContext();
                handler.Context.Context["dbh"] = dbh;
            }
            try
            {
                foreach (IHandler handler in handlers)
                {
                    // The returned bool is ignored; only an exception refuses the save.
                    if (create) ((ICreateHandler)handler).CreatingHandle(planType, datas, plan, allDatas, "host");
                    else ((IUpdateHandler)handler).UpdatingHandler(planType, datas, plan, allDatas, "host");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("  refused: " + ex.Message);
                return;
            }

            // the save itself: the device from the ledger, the items under the plan's id
            string ledger = planType.GetProperty("YW_GCSBXX") != null ? "YW_GCSBXX" : "YW_GYSBTZ";
            // A plan with a YW_GCSBXX property names its device in GCSB_Id; any other plan names
            // it in GYSB_Id, from YW_GYSBTZ.
            object deviceId = planType.GetProperty(ledger == "YW_GCSBXX" ? "GCSB_Id" : "GYSB_Id").GetValue(plan);
            // Gets the first ledger entry whose Id equals the device id, or null.
            planType.GetProperty(ledger).SetValue(plan, EntitySet(dbh, ledger).Cast<object>()
                .FirstOrDefault(d => Equals(d.GetType().GetProperty("Id").GetValue(d), deviceId)));
            // The link to the plan is the first property ending in _Id other than Id, for example
            // GCSBXJGC_Id.
            PropertyInfo foreignKey = itemType.GetProperties().First(p => p.Name != "Id" && p.Name.EndsWith("_Id"));
            foreach (object item in items)
            {
                foreignKey.SetValue(item, planId);
            }
            IList plans = EntitySet(dbh, name), storedItems = EntitySet(dbh, name + "_NR");
            // A plan already stored under this Id is replaced along with its items, for create
            // too; ToList copies the matches so the list isn't changed while it is enumerated.
            foreach (object old in plans.Cast<object>().Where(p => Equals(id.GetValue(p), planId)).ToList())
            {
                plans.Remove(old);
            }
            foreach (object old in storedItems.Cast<object>().Where(i => Equals(foreignKey.GetValue(i), planId)).ToList())
            {
                storedItems.Remove(old);
            }
            plans.Add(plan);
            foreach (object item in items)
            {
                storedItems.Add(item);
            }

            // Exceptions from after-handlers are not caught and end the program.
            foreach (IHandler handler in handlers)
            {
                if (create) ((ICreateHandler)handler).CreatedHandle(planType, datas, plan, allDatas, "host");
                else ((IUpdateHandler)handler).UpdatedHandler(planType, datas, plan, allDatas, "host");
            }
            Console.WriteLine("  saved: " + name + " " + planId + " with " + items.Count + " item(s)");
        }
    }
}
