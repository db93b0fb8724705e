/*
 * Update hooks for YW_GYSBXJGC records. UpdatingHandler runs before the save and throws if the
 * record's device is being changed to one that another stored record already uses. UpdatedHandler
 * runs after the save: it takes the saved row from allDatas and describes the device from the
 * ledger (YW_GYSBTZ). It turns each YW_GYSBXJGC_NR child row into a DeviceInfo_Item and posts
 * everything, wrapped in a Para, to the UpdateInspectionDevice endpoint. Both hooks need a
 * DBHelper stored in the Context dictionary under "dbh".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Zth.Helpers;
using Zth.DB;
using MesEF;
using Handler.UpdateHandler;
using Zth.Entitys;
using Handler.Attribute;
using Handler;
using Handler_YH.Helper;
using Handler_YH.Models;
using Newtonsoft.Json;
namespace Handler_YH.UpdateHandler
{
    using DBHelper = Zth.DB.DBHelper;
    [HandlerAttribute(For = "YW_GYSBXJGC", Flag = HandleFlag.UPDATE)]
    public class YW_GYSBXJGC_Update : IUpdateHandler
    {
        #region IUpdateHandler 成员

        public bool UpdatingHandler(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID)
        {
            // An update with no rows skips the check, and true lets the save proceed.
            if (datas == null || datas.Count == 0)
            {
                return true;
            }
            if (!this.Context.Context.ContainsKey("dbh"))
            {
                throw new Exception(string.Format("创建巡检缺少[Zth.DB.DBHelper]实例！"));
            }
            DBHelper dbh = this.Context.Context["dbh"] as DBHelper;
            YW_GYSBXJGC main = mainData as YW_GYSBXJGC;
            // selectOld is the stored state of the record being updated; select is the first
            // stored record already using the incoming device id.
            YW_GYSBXJGC selectOld = dbh.Entities.YW_GYSBXJGC.FirstOrDefault(e => e.Id == main.Id);
            YW_GYSBXJGC select = dbh.Entities.YW_GYSBXJGC.FirstOrDefault(e => e.GYSB_Id == main.GYSB_Id);
            // The conflict check applies only when the device id changes. Switching from D1 to D2
            // throws when a stored row already has GYSB_Id D2. Keeping D1 passes, although select
            // would then be this same record.
            if (selectOld.GYSB_Id != main.GYSB_Id)
            {
                if (select != null)
                {
                    throw new Exception(string.Format("该巡检设备已经设置巡检项目,请到查询页面选择该设备并进行修改!"));
                }
            }
            return true;
        }
        #endregion

        #region IUpdateHandler 成员

        public bool UpdatedHandler(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID)
        {
            if (datas == null || datas.Count == 0)
            {
                return true;
            }
            IList<object> objlist = null;
            if (!this.Context.Context.ContainsKey("dbh"))
            {
                throw new Exception(string.Format("创建点检缺少[Zth.DB.DBHelper]实例！"));
            }
            if (allDatas.ContainsKey(typeof(MesEF.YW_GYSBXJGC)))
            {
                // Only the first entry stored under the YW_GYSBXJGC type is used.
                objlist = allDatas[typeof(MesEF.YW_GYSBXJGC)];
            }

            DBHelper dbh = this.Context.Context["dbh"] as DBHelper;
            MesEF.YW_GYSBXJGC yw_SBXJGC = objlist[0] as MesEF.YW_GYSBXJGC;
            string sourceId = yw_SBXJGC.Id;
            string deviceId = yw_SBXJGC.GYSB_Id;

            DeviceInfo deviceInfo = new DeviceInfo();

            // gysbsbModel only decides whether the device fields are filled; gysbModel is the
            // ledger row for the device, found by its Id.
            MesEF.YW_GYSBXJGC gysbsbModel = dbh.Entities.YW_GYSBXJGC.FirstOrDefault(e => e.GYSB_Id == deviceId);
            MesEF.YW_GYSBTZ gysbModel = dbh.Entities.YW_GYSBTZ.FirstOrDefault(e => e.Id == deviceId);
            try
            {
                // Without a stored record for the device, the DeviceInfo JSON has all fields null.
                if (gysbsbModel != null)
                {
                    deviceInfo.DeviceType = "工艺设备类";
                    // The code comes from the stored record, while the description below reads
                    // GYSB_BM and GYSB_GGXH from the incoming row.
                    deviceInfo.DeviceCode = gysbsbModel.GYSB_BM;
                    deviceInfo.DeviceInfo1 = string.Empty;

                    // gysbModel was found by Id == deviceId, which is yw_SBXJGC.GYSB_Id, so this
                    // holds whenever a ledger row exists.
                    if (gysbModel.Id == yw_SBXJGC.GYSB_Id)
                    {
                        deviceInfo.DeviceName = gysbModel.GYSB_MC;
                    }
                    deviceInfo.DeviceInfo1 = string.Empty;
                    // Non-empty values become label:value pairs ending in ';'. Code B7 and model
                    // M2 with no name give "设备编码:B7;设备型号:M2;".
                    if (!string.IsNullOrEmpty(yw_SBXJGC.GYSB_BM))
                    {
                        deviceInfo.DeviceInfo1 += "设备编码:" + yw_SBXJGC.GYSB_BM + ";";
                    }

                    if (!string.IsNullOrEmpty(gysbModel.GYSB_MC))
                    {
                        deviceInfo.DeviceInfo1 += "设备名称:" + deviceInfo.DeviceName + ";";
                    }
                    if (!string.IsNullOrEmpty(yw_SBXJGC.GYSB_GGXH))
                    {
                        deviceInfo.DeviceInfo1 += "设备型号:" + yw_SBXJGC.GYSB_GGXH + ";";
                    }
                }
                string deviceInfoJson = JsonConvert.SerializeObject(deviceInfo);

                List<DeviceInfo_Item> deviceInfo_Items = new List<DeviceInfo_Item>();
                string deviceInfoItemsJson = "[]";
                // Items are the child rows whose GYSBXJGC_Id is the saved record's Id; no rows
                // still post an items field of "[]".
                List<MesEF.YW_GYSBXJGC_NR> yw_SBXJs = dbh.Entities.YW_GYSBXJGC_NR.Where(e => e.GYSBXJGC_Id == sourceId).ToList();
                if (yw_SBXJs.Count > 0)
                {
                    foreach (MesEF.YW_GYSBXJGC_NR item in yw_SBXJs)
                    {
                        DeviceInfo_Item deviceInfo_Item = new DeviceInfo_Item();

                        string ShiJian = string.Empty;
                        string XianZhi = string.Empty;
                        // The shift text joins the true flags in the order before, during, after
                        // and handover. A flag appends ",x" after earlier text and otherwise
                        // starts it. SFBZJC and SFJJBJC true give "班中,交接班"; no true flag,
                        // including nulls, gives "其他".
                        if (item.SFBQJC == true)
                        {
                            ShiJian = "班前";
                        }
                        if (ShiJian != "" && (item.SFBZJC == true))
                        {
                            ShiJian += ",班中";
                        }
                        if ((ShiJian == "" && (item.SFBZJC == true)))
                        {
                            ShiJian = "班中";
                        }
                        if (ShiJian != "" && (item.SFBHJC == true))
                        {
                            ShiJian += ",班后";
                        }
                        if ((ShiJian == "" && (item.SFBHJC == true)))
                        {
                            ShiJian = "班后";
                        }
                        if (ShiJian != "" && (item.SFJJBJC == true))
                        {
                            ShiJian += ",交接班";
                        }
                        if ((ShiJian == "" && (item.SFJJBJC == true)))
                        {
                            ShiJian = "交接班";
                        }
                        if (ShiJian == "" || ShiJian == string.Empty)
                        {
                            ShiJian = "其他";
                        }

                        deviceInfo_Item.CategoryType = ShiJian;
                        deviceInfo_Item.SourceId = item.Id;

                        // "dx" is sent when no item type is linked; otherwise its Remarks value is
                        // sent.
                        if (item.JC_ItemType == null)
                        {
                            deviceInfo_Item.ItemType = "dx";
                        }
                        else
                        {
                            deviceInfo_Item.ItemType = item.JC_ItemType.Remarks;
                        }

                        // Name and description are the fixed text "观察" for every item; the check
                        // content JCNR goes into ItemMethod, and no limit text is added.
                        deviceInfo_Item.ItemName = "观察";
                        deviceInfo_Item.ItemMethod = item.JCNR;
                        deviceInfo_Item.ItemDesc = "观察";

                        deviceInfo_Items.Add(deviceInfo_Item);
                    }
                }
                deviceInfoItemsJson = JsonConvert.SerializeObject(deviceInfo_Items);

                Para para = new Para();
                para.sourceId = sourceId;
                para.deviceId = deviceId;
                para.deviceInfo = deviceInfoJson;
                // deviceInfo and deviceInfoItem are already JSON strings, so the outer body nests
                // them as string values.
                para.deviceInfoItem = deviceInfoItemsJson;
                HttpClientHelper httpClientHelper = new HttpClientHelper();
                // The base address comes from the PanoramaUrl app setting; a missing key
                // concatenates as empty, leaving only the path.
                string url = System.Configuration.ConfigurationManager.AppSettings["PanoramaUrl"] + "/api/Interface/UpdateInspectionDevice";
                string codeStutes = "200";
                string postData = JsonConvert.SerializeObject(para);
                // The returned body and status are not inspected.
                httpClientHelper.PostResponse(url, postData, out codeStutes);
            }
            catch (Exception ex)
            {
            }
            // Exceptions raised inside the try are caught, so the hook reports true whether or not
            // the post went through.
            return true;
        }
        #endregion

        #region IHandler 成员
        /// <summary>
        /// Always -1000; assignments are ignored.
        /// </summary>
        public int Order
        {
            get
            {
                return -1000;
            }
            set
            {

            }
        }
        /// <summary>
        /// Both hooks take their DBHelper from the "dbh" key of this context's dictionary.
        /// </summary>
        public Handler.HandlerContext Context { get; set; }
        #endregion
    }
}
