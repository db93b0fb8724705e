/*
 * Update hooks for YW_GYSBJSDJGC records. Before saving, UpdatingHandler refuses to move a record
 * onto a device that already has a stored record. After saving, UpdatedHandler takes the saved row
 * from allDatas and builds a DeviceInfo from the device ledger (YW_GYSBTZ). It also builds one
 * DeviceInfo_Item per YW_GYSBJSDJGC_NR child row, then posts both, wrapped in a Para, to the
 * UpdateSpotDevice endpoint. Both hooks read the database helper from the Context dictionary under
 * the key "dbh" and throw when it is absent.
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
    [HandlerAttribute(For = "YW_GYSBJSDJGC", Flag = HandleFlag.UPDATE)]
    public class YW_GYSBJSDJGC_Update : IUpdateHandler
    {
        #region IUpdateHandler 成员

        public bool UpdatingHandler(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID)
        {
            // With no rows in the update there is nothing to check, and returning true lets the
            // save go on.
            if (datas == null || datas.Count == 0)
            {
                return true;
            }
            if (!this.Context.Context.ContainsKey("dbh"))
            {
                throw new Exception(string.Format("创建巡检缺少[Zth.DB.DBHelper]实例！"));
            }
            DBHelper dbh = this.Context.Context["dbh"] as DBHelper;
            YW_GYSBJSDJGC main = mainData as YW_GYSBJSDJGC;
            // selectOld is the row as stored before this update, found by primary key; select is
            // the first stored row already linked to the incoming device id.
            YW_GYSBJSDJGC selectOld = dbh.Entities.YW_GYSBJSDJGC.FirstOrDefault(e => e.Id == main.Id);
            YW_GYSBJSDJGC select = dbh.Entities.YW_GYSBJSDJGC.FirstOrDefault(e => e.GYSB_Id == main.GYSB_Id);
            // Only a change of device is checked. Moving a record from device D1 to D2 throws if
            // any stored row already has GYSB_Id D2. An update that keeps D1 passes, even though
            // select then finds the record itself.
            if (selectOld.GYSB_Id != main.GYSB_Id)
            {
                if (select != null)
                {
                    throw new Exception(string.Format("该点检设备已经设置巡检项目,请到查询页面选择该设备并进行修改!"));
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
            if (allDatas.ContainsKey(typeof(MesEF.YW_GYSBJSDJGC)))
            {
                // The saved row is looked up by its entity type, and only the first entry of that
                // list is used.
                objlist = allDatas[typeof(MesEF.YW_GYSBJSDJGC)];
            }

            DBHelper dbh = this.Context.Context["dbh"] as DBHelper;
            MesEF.YW_GYSBJSDJGC yw_SBJCGC = objlist[0] as MesEF.YW_GYSBJSDJGC;
            string sourceId = yw_SBJCGC.Id;
            string deviceId = yw_SBJCGC.GYSB_Id;

            DeviceInfo deviceInfo = new DeviceInfo();

            // gysbsbModel is the first stored record for this device and only decides whether the
            // device details are filled. gysbModel is the ledger row whose Id is the device id.
            MesEF.YW_GYSBJSDJGC gysbsbModel = dbh.Entities.YW_GYSBJSDJGC.FirstOrDefault(e => e.GYSB_Id == deviceId);
            MesEF.YW_GYSBTZ gysbModel = dbh.Entities.YW_GYSBTZ.FirstOrDefault(e => e.Id == deviceId);
            try
            {
                // When no record exists for the device, DeviceInfo is serialized with every field
                // null.
                if (gysbsbModel != null)
                {
                    deviceInfo.DeviceType = "工艺设备类";
                    // The code comes from the stored record, while the description text below uses
                    // the incoming row's GYSB_BM and GYSB_GGXH.
                    deviceInfo.DeviceCode = gysbsbModel.GYSB_BM;
                    deviceInfo.DeviceInfo1 = string.Empty;

                    // gysbModel was found by Id == deviceId, and deviceId is yw_SBJCGC.GYSB_Id, so
                    // whenever a ledger row exists this holds and the name is copied.
                    if (gysbModel.Id == yw_SBJCGC.GYSB_Id)
                    {
                        deviceInfo.DeviceName = gysbModel.GYSB_MC;
                    }
                    deviceInfo.DeviceInfo1 = string.Empty;
                    // DeviceInfo1 collects label:value pairs, each ending in ';', and skips empty
                    // values. Code A01, name Press and model X1 give
                    // "设备编码:A01;设备名称:Press;设备型号:X1;".
                    if (!string.IsNullOrEmpty(yw_SBJCGC.GYSB_BM))
                    {
                        deviceInfo.DeviceInfo1 += "设备编码:" + yw_SBJCGC.GYSB_BM + ";";
                    }

                    if (!string.IsNullOrEmpty(gysbModel.GYSB_MC))
                    {
                        deviceInfo.DeviceInfo1 += "设备名称:" + deviceInfo.DeviceName + ";";
                    }
                    if (!string.IsNullOrEmpty(yw_SBJCGC.GYSB_GGXH))
                    {
                        deviceInfo.DeviceInfo1 += "设备型号:" + yw_SBJCGC.GYSB_GGXH + ";";
                    }
                }
                string deviceInfoJson = JsonConvert.SerializeObject(deviceInfo);

                List<DeviceInfo_Item> deviceInfo_Items = new List<DeviceInfo_Item>();
                string deviceInfoItemsJson = "[]";
                // Check items are the child rows whose GYSBJCJCGC_Id equals the saved record's Id.
                // With none, the item list serializes to "[]".
                List<MesEF.YW_GYSBJSDJGC_NR> yw_NRs = dbh.Entities.YW_GYSBJSDJGC_NR.Where(e => e.GYSBJCJCGC_Id == sourceId).ToList();
                if (yw_NRs.Count > 0)
                {
                    foreach (MesEF.YW_GYSBJSDJGC_NR item in yw_NRs)
                    {
                        DeviceInfo_Item deviceInfo_Item = new DeviceInfo_Item();

                        string ShiJian = string.Empty;
                        string XianZhi = string.Empty;
                        // CategoryType lists the shift flags that are true, in the fixed order
                        // before, during, after and handover, joined by commas. Each pair of ifs
                        // appends ",x" when text exists and otherwise starts the text. SFBQJC and
                        // SFBHJC true give "班前,班后"; only SFBZJC gives "班中"; no flag true, whether
                        // false or null, gives "其他".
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
                        if(ShiJian == "" || ShiJian ==string.Empty)
                        {
                            ShiJian = "其他";
                        }

                        deviceInfo_Item.CategoryType = ShiJian;
                        deviceInfo_Item.SourceId = item.Id;

                        // Items with no linked JC_ItemType are sent with type "dx"; otherwise the
                        // type's Remarks value is sent.
                        if(item.JC_ItemType == null)
                        {
                            deviceInfo_Item.ItemType = "dx";
                        }
                        else
                        {
                            deviceInfo_Item.ItemType = item.JC_ItemType.Remarks;
                        }
                       
                        // ItemName stays null when no JC_DJJXLX is linked.
                        if (item.JC_DJJXLX != null)
                        {
                            deviceInfo_Item.ItemName = item.JC_DJJXLX.DJJXLX_MC;
                        }
                        // The limits are appended to the reference standard CKBZ. CKBZ "std", SX
                        // "10" and XX "2" give "std;上限:10;下限:2;". With only XX set, the result is
                        // "std下限:2;", because only the upper-limit part adds a leading ';'.
                        if (!string.IsNullOrEmpty(item.SX))
                        {
                            XianZhi += ";上限:" + item.SX + ";";

                        }
                        if (!string.IsNullOrEmpty(item.XX))
                        {
                            XianZhi += "下限:" + item.XX + ";";
                        }
                        deviceInfo_Item.ItemMethod = item.CKBZ + XianZhi;
                        deviceInfo_Item.ItemDesc = item.SBXJYD;

                        deviceInfo_Items.Add(deviceInfo_Item);
                    }
                }
                deviceInfoItemsJson = JsonConvert.SerializeObject(deviceInfo_Items);

                // deviceInfo and deviceInfoItem already hold JSON text, so the posted body carries
                // them as string fields with JSON nested inside.
                Para para = new Para();
                para.sourceId = sourceId;
                para.deviceId = deviceId;
                para.deviceInfo = deviceInfoJson;
                para.deviceInfoItem = deviceInfoItemsJson;
                HttpClientHelper httpClientHelper = new HttpClientHelper();
                // The base address comes from the PanoramaUrl app setting. If the key is missing,
                // the null concatenates as empty and only the path remains.
                string url = System.Configuration.ConfigurationManager.AppSettings["PanoramaUrl"] + "/api/Interface/UpdateSpotDevice";
                string codeStutes = "200";
                string postData = JsonConvert.SerializeObject(para);
                // Neither the status nor the response body is read, so the outcome of the post
                // does not change what this method returns.
                httpClientHelper.PostResponse(url, postData, out codeStutes);
            }
            catch (Exception ex)
            {
            }
            // Any exception inside the try, including a failed request, ends in the catch, and the
            // method still returns true.
            return true;
        }
        #endregion

        #region IHandler 成员
        /// <summary>
        /// The getter always returns -1000, and the setter discards any assigned value.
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
        /// Both hooks read the "dbh" entry of this object's Context dictionary.
        /// </summary>
        public Handler.HandlerContext Context { get; set; }
        #endregion


    }
}
