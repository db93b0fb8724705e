/*
 * Update hook for the YW_GCSBJSDJGC plan entity, registered through the handler attribute for the
 * Update flag. Before the save, UpdatingHandler rejects moving a plan onto a device that another
 * plan already uses. After the save, UpdatedHandler builds a device summary and a list of check
 * items from the stored check-content rows and posts both as JSON to the service configured as
 * PanoramaUrl. Both handlers take the entity context from the "dbh" entry of the shared
 * HandlerContext and return true unless they throw.
 */
using Handler_YH.Helper;
using Handler_YH.Models;
using MesEF;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Zth.DB;
using Zth.Helpers;

namespace Handler_YH.UpdateHandler
{
    [Handler.Attribute.HandlerAttribute(For = "YW_GCSBJSDJGC", Flag = Handler.Attribute.HandleFlag.Update)]
    public class YW_GCSBJSDJGC_Update : Handler.UpdateHandler.IUpdateHandler
    {
        #region IUpdateHandler 成员

        /// <summary>
        /// Runs before the save, with mainData holding the edited values; it writes nothing and
        /// only validates.
        /// </summary>
        public bool UpdatingHandler(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID)
        {
            if (datas == null || datas.Count == 0)
            {
                return true;
            }
            // Context.Context must hold a Zth.DB.DBHelper under "dbh"; without one the update is
            // stopped with an exception.
            if (!Context.Context.ContainsKey("dbh"))
            {
                throw new Exception(string.Format("创建巡检缺少[Zth.DB.DBHelper]实例！"));
            }
            Zth.DB.DBHelper dbh = (Context.Context["dbh"] as Zth.DB.DBHelper);
            YW_GCSBJSDJGC main = mainData as YW_GCSBJSDJGC;

            // modelItem is the stored row and still holds the device from before this edit.
            // deviceItem is any plan already pointing at the requested device.
            YW_GCSBJSDJGC modelItem = dbh.Entities.YW_GCSBJSDJGC.FirstOrDefault(e => e.Id == main.Id);
             var  deviceItem= dbh.Entities.YW_GCSBJSDJGC.FirstOrDefault(e => e.GCSB_Id == main.GCSB_Id);
             // The check applies only when the device changed. Keeping the same GCSB_Id is
             // allowed, even though deviceItem is then the plan itself. For example, moving a plan
             // from device A to device B is rejected if any plan already has GCSB_Id B.
             if (modelItem.GCSB_Id != main.GCSB_Id && deviceItem != null)
            {
                throw new Exception(string.Format("该点检设备已经设置巡检项目,请到查询页面选择该设备并进行修改!"));
            }
            return true;
        }

        /// <summary>
        /// Runs after the save. Any error inside the try is swallowed and true is still returned,
        /// so the remote push can never fail the update.
        /// </summary>
        public bool UpdatedHandler(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID)
        {
            if (datas == null || datas.Count == 0)
            {
                return true;
            }
            IList<object> currntItem = null;
            if (!Context.Context.ContainsKey("dbh"))
            {
                throw new Exception(string.Format("创建点检缺少[Zth.DB.DBHelper]实例！"));
            }
            // The saved plan is taken from the first YW_GCSBJSDJGC entry in allDatas rather than
            // from mainData.
            if (allDatas.ContainsKey(typeof(YW_GCSBJSDJGC)))
            {
                currntItem = allDatas[typeof(YW_GCSBJSDJGC)];
            }
            Zth.DB.DBHelper dbh = (Context.Context["dbh"] as Zth.DB.DBHelper);

            YW_GCSBJSDJGC main = currntItem[0] as YW_GCSBJSDJGC;
            string sourceId = main.Id;
            string deviceId = main.GCSB_Id;
            DeviceInfo di = new DeviceInfo();
            // These lookups sit outside the try, so database errors here propagate. A missing
            // YW_GCSBXX row only throws inside the try, and only when GSDJGC exists; the handler
            // then ends without posting.
            YW_GCSBJSDJGC GSDJGC = dbh.Entities.YW_GCSBJSDJGC.FirstOrDefault(e => e.GCSB_Id == deviceId);
            YW_GCSBXX gcsbxx = dbh.Entities.YW_GCSBXX.FirstOrDefault(e => e.Id == deviceId);
            try
            {
                // If no plan references the device, di is serialized with only its default values.
                if (GSDJGC != null)
                {
                    di.DeviceType = "工程设备类";
                    di.DeviceCode = GSDJGC.GCSB_BM;
                    di.DeviceInfo1 = string.Empty;
                    if (gcsbxx.Id == main.GCSB_Id)
                    {
                        di.DeviceName = gcsbxx.GCSBXX_MC;
                    }
                    di.DeviceInfo1 = string.Empty;
                    // DeviceInfo1 becomes a list of semicolon-terminated labels. For example, code
                    // X1, name Pump and model M2 give "设备编码:X1;设备名称:Pump;设备型号:M2;". Each part is
                    // left out when its source is empty.
                    if (!string.IsNullOrEmpty(main.GCSB_BM))
                    {
                        di.DeviceInfo1 = di.DeviceInfo1 + "设备编码:" + main.GCSB_BM + ";";
                    }
                    if (!string.IsNullOrEmpty(gcsbxx.GCSBXX_MC))
                    {
                        di.DeviceInfo1 = di.DeviceInfo1 + "设备名称:" + di.DeviceName + ";";
                    }

                    if (!string.IsNullOrEmpty(main.GCSB_GGXH))
                    {
                        di.DeviceInfo1 = di.DeviceInfo1 + "设备型号:" + main.GCSB_GGXH + ";";
                    }
                }

                //设备基本信息
                string deviceInfo = JsonConvert.SerializeObject(di);
                List<DeviceInfo_Item> mDeviceInfo_Item = new List<DeviceInfo_Item>();
                string deviceInfoItem = "[]";
                // Check-content rows are linked to this plan through GCSBJCJCGC_Id; when there are
                // none, the item list serializes as [].
                var MGCSBJSDJGC_NR = dbh.Entities.YW_GCSBJSDJGC_NR.Where(e => e.GCSBJCJCGC_Id == sourceId).ToList();
                if (MGCSBJSDJGC_NR.Count > 0)
                {
                    //设备检测基础信息
                    foreach (var item in MGCSBJSDJGC_NR)
                    {
                        DeviceInfo_Item mItem = new DeviceInfo_Item();
                        string bz = string.Empty;
                        string sxmall = string.Empty;

                        // bz joins the shift flags in a fixed order, separated by commas. With
                        // SFBQJC and SFBHJC set it is "班前,班后"; with only SFBZJC it is "班中". Each
                        // flag is compared with == true, so null counts as not set.
                        if (item.SFBQJC == true)
                            bz = "班前";
                        if (bz != "" && item.SFBZJC == true)
                            bz = bz + ",班中";
                        if (bz == "" && item.SFBZJC == true)
                            bz = "班中";
                        if (bz != "" && item.SFBHJC == true)
                            bz = bz + ",班后";
                        if (bz == "" && item.SFBHJC == true)
                            bz = "班后";
                        if (bz != "" && item.SFJJBJC == true)
                            bz = bz + ",交接班";
                        if (bz == "" && item.SFJJBJC == true)
                            bz = "交接班";

                        // When no flag is set, the category falls back to "其他".
                        if (bz == "" || bz == string.Empty)
                        {
                            bz = "其他";
                        }
                        mItem.CategoryType = bz;


                        mItem.SourceId = item.Id;
                        // Items with no JC_ItemType default to the type code "dx"; otherwise the
                        // type's Remarks is used.
                        if (item.JC_ItemType == null)
                            mItem.ItemType = "dx";
                        else
                            mItem.ItemType = item.JC_ItemType.Remarks;

                        if (item.JC_DJJXLX != null)
                        {
                            mItem.ItemName = item.JC_DJJXLX.DJJXLX_MC;
                        }

                        // sxmall appends the limits after CKBZ. SX 10 and XX 2 give
                        // ";上限:10;下限:2;", while XX 2 alone gives "下限:2;" with no leading
                        // separator.
                        if (!string.IsNullOrEmpty(item.SX))
                        {
                            sxmall = sxmall + ";上限:" + item.SX + ";";
                        }
                        if (!string.IsNullOrEmpty(item.XX))
                        {
                            sxmall = sxmall + "下限:" + item.XX + ";";
                        }
                        mItem.ItemMethod = item.CKBZ + sxmall;
                        mItem.ItemName = item.SBXJYD;
                        mItem.ItemDesc = item.SBXJYD;
                        mDeviceInfo_Item.Add(mItem);
                    }
                }
                deviceInfoItem = JsonConvert.SerializeObject(mDeviceInfo_Item);
                Para para = new Para();
                para.sourceId = sourceId;
                para.deviceId = deviceId;
                para.deviceInfo = deviceInfo;
                para.deviceInfoItem = deviceInfoItem;
                HttpClientHelper http = new HttpClientHelper();
                // The base address comes from the PanoramaUrl app setting; this handler posts to
                // the UpdateSpotDevice endpoint.
                string url = System.Configuration.ConfigurationManager.AppSettings["PanoramaUrl"] + "/api/Interface/UpdateSpotDevice";
                string result = "200";
                string json = JsonConvert.SerializeObject(para);
                // PostResponse fills result, but nothing reads it, so the reply has no effect on
                // the return value.
                http.PostResponse(url, json, out result);
            }
            catch (Exception ex)
            { }

            return true;
        }

        /// <summary>
        /// Always -1000; the setter discards any assignment.
        /// </summary>
        public int Order
        {
            get { return -1000; }
            set { }
        }

        /// <summary>
        /// Must be set, with a "dbh" entry, before either handler is called.
        /// </summary>
        public Handler.HandlerContext Context
        {
            get;
            set;
        }
        #endregion
    }
}
