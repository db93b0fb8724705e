/*
 * Update hook for the YW_GCSBXJGC plan entity, with the same shape as the YW_GCSBJSDJGC handler.
 * The pre-save step blocks reassigning a plan to a device that already has one. The post-save step
 * posts the device summary and its check items to the PanoramaUrl service. Here the items come
 * from YW_GCSBXJGC_NR rows, use the fixed "观察" labels with JCNR as the method, carry no limit
 * values, and go to the UpdateInspectionDevice endpoint.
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
    [Handler.Attribute.HandlerAttribute(For = "YW_GCSBXJGC", Flag = Handler.Attribute.HandleFlag.Update)]
    public class YW_GCSBXJGC_Update : Handler.UpdateHandler.IUpdateHandler
    {
        #region IUpdateHandler 成员

        /// <summary>
        /// Validation only; it runs before the save against the edited values in mainData.
        /// </summary>
        public bool UpdatingHandler(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID)
        {
            if (datas == null || datas.Count == 0)
            {
                return true;
            }
            // Both handlers depend on a Zth.DB.DBHelper stored under "dbh" in Context.Context.
            if (!Context.Context.ContainsKey("dbh"))
            {
                throw new Exception(string.Format("创建巡检缺少[Zth.DB.DBHelper]实例！"));
            }
            Zth.DB.DBHelper dbh = (Context.Context["dbh"] as Zth.DB.DBHelper);
            YW_GCSBXJGC main = mainData as YW_GCSBXJGC;

            // modelItem is the stored row with the device from before this edit. deviceItem is any
            // plan already on the requested device.
            YW_GCSBXJGC modelItem = dbh.Entities.YW_GCSBXJGC.FirstOrDefault(e => e.Id == main.Id);
            var deviceItem = dbh.Entities.YW_GCSBXJGC.FirstOrDefault(e => e.GCSB_Id == main.GCSB_Id);
            // An unchanged GCSB_Id passes, even though deviceItem is then the plan itself. A
            // changed one is rejected when any plan already uses the new device.
            if (modelItem.GCSB_Id!= main.GCSB_Id&&deviceItem!=null)
            {
                throw new Exception(string.Format("该巡检设备已经设置巡检项目,请到查询页面选择该设备并进行修改!"));
            }
            return true;
        }

        /// <summary>
        /// Post-save sync. Errors inside the try are swallowed and the method returns true, so the
        /// remote call never fails the update.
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
            // The saved plan is the first YW_GCSBXJGC entry in allDatas, not mainData.
            if (allDatas.ContainsKey(typeof(YW_GCSBXJGC)))
            {
                currntItem = allDatas[typeof(YW_GCSBXJGC)];
            }
            Zth.DB.DBHelper dbh = (Context.Context["dbh"] as Zth.DB.DBHelper);

            YW_GCSBXJGC main = currntItem[0] as YW_GCSBXJGC;
            string sourceId = main.Id;
            string deviceId = main.GCSB_Id;
            DeviceInfo di = new DeviceInfo();
            // These lookups run outside the try, so database errors here propagate. A missing
            // YW_GCSBXX row only throws inside the try when GSXJGC exists, and the handler then
            // ends silently without posting.
            YW_GCSBXJGC GSXJGC = dbh.Entities.YW_GCSBXJGC.FirstOrDefault(e => e.GCSB_Id == deviceId);
            YW_GCSBXX gcsbxx = dbh.Entities.YW_GCSBXX.FirstOrDefault(e => e.Id == deviceId);
            try
            {
                if (GSXJGC != null)
                {
                    di.DeviceType = "工程设备类";
                    di.DeviceCode = GSXJGC.GCSB_BM;
                    di.DeviceInfo1 = string.Empty;
                    if (gcsbxx.Id == main.GCSB_Id)
                    {
                        di.DeviceName = gcsbxx.GCSBXX_MC;
                    }
                    di.DeviceInfo1 = string.Empty;
                    // Labels are semicolon-terminated and skipped when their source is empty; for
                    // example, code X1 and name Pump with no model give "设备编码:X1;设备名称:Pump;".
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
                // Items belong to this plan through GCSBXJGC_Id; when there are no rows, the list
                // serializes as an empty JSON array.
                var MGCSBXJGC_NR = dbh.Entities.YW_GCSBXJGC_NR.Where(e => e.GCSBXJGC_Id == sourceId).ToList();
                if (MGCSBXJGC_NR.Count > 0)
                {
                    //设备检测基础信息
                    foreach (var item in MGCSBXJGC_NR)
                    {
                        DeviceInfo_Item mItem = new DeviceInfo_Item();
                        string bz = string.Empty;
                        string sxmall = string.Empty;

                        // Shift flags are joined in order with commas; for example, SFBZJC and
                        // SFJJBJC give "班中,交接班". A null flag counts as not set, and when none is
                        // set the category is "其他".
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

                        if (bz == "" || bz == string.Empty)
                        {
                            bz = "其他";
                        }
                        mItem.CategoryType = bz;


                        mItem.SourceId = item.Id;

                        // With no JC_ItemType the type is "dx"; otherwise its Remarks text is the
                        // type.
                        if (item.JC_ItemType == null)
                            mItem.ItemType = "dx";
                        else
                            mItem.ItemType = item.JC_ItemType.Remarks;
                        // Name and description are the constant "观察", and the check content JCNR
                        // becomes the method, with no upper or lower limits appended.
                        mItem.ItemName = "观察";
                        mItem.ItemMethod = item.JCNR;
                        mItem.ItemDesc = "观察";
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
                // Same PanoramaUrl base as the other handler, but this one posts to the
                // UpdateInspectionDevice endpoint.
                string url = System.Configuration.ConfigurationManager.AppSettings["PanoramaUrl"] + "/api/Interface/UpdateInspectionDevice";
                string result = "200";
                string json = JsonConvert.SerializeObject(para);
                // The out result is never examined, so the service reply does not affect the
                // outcome.
                http.PostResponse(url, json, out result);
            }
            catch (Exception ex)
            { }

            return true;
        }

        /// <summary>
        /// Always -1000; assignments are ignored.
        /// </summary>
        public int Order
        {
            get { return -1000; }
            set { }
        }

        public Handler.HandlerContext Context
        {
            get;
            set;
        }
        #endregion
    }
}
