/*
 * A create handler for YW_GYSBXJGC, marked by HandlerAttribute. CreatingHandle takes a DBHelper
 * from the handler context under "dbh". It refuses the create by throwing when a stored
 * YW_GYSBXJGC already has the same GYSB_Id. CreatedHandle builds a DeviceInfo from the first
 * YW_GYSBXJGC and its YW_GYSBTZ, and a DeviceInfo_Item list from the YW_GYSBXJGC_NR entries in
 * allDatas. It serializes both into a Para and POSTs it as JSON to the PanoramaUrl app setting
 * plus the CreateInspectionDevice path. CreatedHandle swallows errors from that work and returns
 * true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Zth;
using Handler;
using Handler.Attribute;
using Handler.CreateHandler;
using Zth.DB;
using MesEF;
using Handler_YH.Models;

using Handler_YH.Helper;
using Newtonsoft.Json;

namespace Handler_YH.CreateHandler
{
    using DBHelper = Zth.DB.DBHelper;
    [HandlerAttribute(For = "YW_GYSBXJGC",Flag=HandleFlag.DEFAULT)]
    public class YW_GYSBXJGC_Create : ICreateHandler
    {
        public int Order { get; set; }

        /// <summary>
        /// Context.Context must hold a "dbh" entry; both handlers check for it.
        /// </summary>
        public HandlerContext Context { get; set; }

        public bool CreatedHandle(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID)
        {

            // This indexer sits outside the try, so a missing YW_GYSBXJGC key throws
            // KeyNotFoundException to the caller. An empty list skips all the work and returns
            // true.
            if (allDatas[typeof(YW_GYSBXJGC)].Count > 0)
            {
                try
                {
                    if (datas == null || datas.Count == 0) return true;
                    IList<object> gysbxjgc_list = null;
                    IList<object> gysbxjgc_nr_list = null;
                    if (!this.Context.Context.ContainsKey("dbh"))
                    {
                        throw new Exception(string.Format("创建点检缺少[Zth.DB.DBHelper]实例！"));
                    }
                   
                    if (allDatas.ContainsKey(typeof(YW_GYSBXJGC)))
                    {
                        gysbxjgc_list=allDatas[typeof(YW_GYSBXJGC)];
                    }
                     if (allDatas.ContainsKey(typeof(YW_GYSBXJGC_NR)))
                    {
                        gysbxjgc_nr_list=allDatas[typeof(YW_GYSBXJGC_NR)];
                    }
                      
                    // Only the first YW_GYSBXJGC is used. If its YW_GYSBTZ navigation is null, the
                    // exception lands in the catch and nothing is posted.
                    YW_GYSBXJGC gysbxjgc = gysbxjgc_list[0] as YW_GYSBXJGC;
                    YW_GYSBTZ gysbtz = gysbxjgc.YW_GYSBTZ;
                    string gysbixjgc_id = gysbxjgc.Id;
                    string gysb_id = gysbxjgc.GYSB_Id;
                    DeviceInfo deviceInfo = new DeviceInfo();
                    deviceInfo.DeviceType = "工艺设备类";
                    deviceInfo.DeviceCode = gysbxjgc.GYSB_BM;
                    // DeviceName is filled only when the related ledger record's Id equals
                    // GYSB_Id; otherwise it is left unset.
                    if (gysbtz.Id == gysbxjgc.GYSB_Id) {
                        deviceInfo.DeviceName = gysbtz.GYSB_MC; 
                    }
                    deviceInfo.DeviceInfo1 = string.Empty;

                    // DeviceInfo1 collects "label:value;" pairs; for example, code A1 and model X
                    // with no name give "设备编码:A1;设备型号:X;".
                    if (!string.IsNullOrEmpty(gysbxjgc.GYSB_BM)) {
                        deviceInfo.DeviceInfo1 = deviceInfo.DeviceInfo1 + "设备编码:" + gysbxjgc.GYSB_BM + ";";
                    }
                  
                    if (!string.IsNullOrEmpty(gysbtz.GYSB_MC))
                    {
                        deviceInfo.DeviceInfo1 = deviceInfo.DeviceInfo1 + "设备名称:" + deviceInfo.DeviceName + ";";
                    }
                    if (!string.IsNullOrEmpty(gysbxjgc.GYSB_GGXH)) {
                        deviceInfo.DeviceInfo1 = deviceInfo.DeviceInfo1 + "设备型号:" + gysbxjgc.GYSB_GGXH + ";";
                    }
                  
                    //设备信息序列话
                    string deviceInfoJson = JsonConvert.SerializeObject(deviceInfo);

                    //工艺设备巡检项目
                    List<DeviceInfo_Item> deviceinfo_itemlist = new List<DeviceInfo_Item>();
                    string deviceinfoItemJson = "[]";

                    if (gysbxjgc_nr_list != null)
                    {
                        foreach(object ob in gysbxjgc_nr_list){
                             // The as cast yields null for any other object type, which throws at
                             // the flag checks and aborts through the catch.
                             YW_GYSBXJGC_NR gysbxjgc_nr = ob as YW_GYSBXJGC_NR;
                            DeviceInfo_Item item = new DeviceInfo_Item();
                            string CategoryType = string.Empty;//巡检类型
                            // The flags build a comma list in the fixed order 班前, 班中, 班后, 交接班.
                            // Each later flag appends with a comma when the list is non-empty, or
                            // starts it otherwise. For example, only SFBZJC and SFJJBJC true gives
                            // "班中,交接班". Comparing with == true treats a null flag as false.
                            if (gysbxjgc_nr.SFBQJC == true)
                            {
                                CategoryType = "班前";
                            }
                            if (CategoryType != "" && gysbxjgc_nr.SFBZJC == true)
                            {
                                CategoryType += ",班中";
                            }
                            if (CategoryType == "" && gysbxjgc_nr.SFBZJC == true)
                            {
                                CategoryType = "班中";
                            }
                            if (CategoryType != "" && gysbxjgc_nr.SFBHJC == true)
                            {
                                CategoryType += ",班后";
                            }
                            if (CategoryType == "" && gysbxjgc_nr.SFBHJC == true)
                            {
                                CategoryType = "班后";
                            }
                            if (CategoryType != "" && gysbxjgc_nr.SFJJBJC == true)
                            {
                                CategoryType += ",交接班";
                            }
                            if (CategoryType == "" && gysbxjgc_nr.SFJJBJC == true)
                            {
                                CategoryType = "交接班";
                            }
                            // A record with no flag set gets "其他".
                            if (CategoryType == "" || CategoryType == string.Empty)
                            {
                                CategoryType = "其他";
                            }
                            item.CategoryType = CategoryType;
                            item.SourceId = gysbxjgc_nr.Id;
                            // With no related item type the code "dx" is used; otherwise the
                            // type's Remarks is used.
                            if (gysbxjgc_nr.JC_ItemType == null) {
                                item.ItemType = "dx";
                            } else {
                                item.ItemType = gysbxjgc_nr.JC_ItemType.Remarks;
                            }
                            item.ItemName = gysbxjgc_nr.JCNR;
                            // ItemName and ItemMethod both take JCNR.
                            item.ItemMethod = gysbxjgc_nr.JCNR;
                            item.ItemDesc = "检查";
            
                            deviceinfo_itemlist.Add(item);
                        }
                      
                    }
                    // With no NR entries the empty list serializes to "[]", the same as the
                    // initial value.
                    deviceinfoItemJson = JsonConvert.SerializeObject(deviceinfo_itemlist);

                    //调用接口
                    Para para = new Para();
                    para.sourceId = gysbixjgc_id;
                    para.deviceId = gysb_id;
                    para.deviceInfo = deviceInfoJson;
                    para.deviceInfoItem = deviceinfoItemJson;


                    HttpClientHelper post = new HttpClientHelper();
                    // A missing PanoramaUrl setting concatenates as an empty string, leaving only
                    // the relative path.
                    string url = System.Configuration.ConfigurationManager.AppSettings["PanoramaUrl"] + "/api/Interface/CreateInspectionDevice";
                    string result = "200";

                    string para1 = JsonConvert.SerializeObject(para);
                    // The out value replaces "200", but it is never inspected.
                    post.PostResponse(url, para1, out result);

                }
                catch (Exception ex)
                {

                }
            }
            // Every path that gets past the indexer ends here with true, whether or not the POST
            // worked.
            return true;
        }


        public bool CreatingHandle(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID)
        {
            // An empty or null datas list passes without any check.
            if (datas == null || datas.Count == 0) return true;
            if (!this.Context.Context.ContainsKey("dbh"))
            {
                throw new Exception(string.Format("创建巡检缺少[Zth.DB.DBHelper]实例！"));
            }

            // The as cast yields null if the "dbh" entry holds another type.
            DBHelper dbh = this.Context.Context["dbh"] as DBHelper;

            YW_GYSBXJGC main = mainData as YW_GYSBXJGC;

            // Any stored row with this GYSB_Id throws here, so a device can have only one
            // inspection setup.
            YW_GYSBXJGC xjgc_model=dbh.Entities.YW_GYSBXJGC.FirstOrDefault(e => e.GYSB_Id == main.GYSB_Id);
            if (xjgc_model != null)
            {
                throw new Exception(string.Format("该巡检设备已经设置巡检项目,请到查询页面选择该设备并进行修改!"));
            }
            // True is returned only when no matching row exists.
            return true;
        }
    }
}
