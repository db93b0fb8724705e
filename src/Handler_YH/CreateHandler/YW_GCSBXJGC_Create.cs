/*
 * Refuses duplicate YW_GCSBXJGC records and, once one is created, reports it with its
 * YW_GCSBXJGC_NR item rows to an outside service. CreatingHandle throws when the DBHelper under
 * "dbh" in the handler context finds a stored row with the same GCSB_Id, which stops the creation.
 * CreatedHandle reads the first YW_GCSBXJGC and all item rows from allDatas and builds a
 * DeviceInfo and a DeviceInfo_Item list. It nests both as JSON strings in a Para and posts it to
 * the CreateInspectionDevice path under the PanoramaUrl app setting. The handler context is the
 * only state the methods share.
 */
using Handler;
using Handler.Attribute;
using Handler.CreateHandler;
using Handler_YH.Helper;
using Handler_YH.Models;
using MesEF;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Zth.DB;

namespace Handler_YH.CreateHandler
{
    using DBHelper = Zth.DB.DBHelper;
    [Handler.Attribute.HandlerAttribute(For = "YW_GCSBXJGC", Flag = HandleFlag.Service)]
    public class YW_GCSBXJGC_Create : ICreateHandler, IHandler
    {
        #region ICreateHandler 成员

        /// <summary>
        /// Returns true on every path that finishes; its work is the outbound post built from
        /// allDatas, not a change to the records passed in.
        /// </summary>
        public bool CreatedHandle(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID)
        {
            #region 创建设备巡检项目全景设备

            //获取datas和mainData
            if (allDatas[typeof(YW_GCSBXJGC)].Count > 0)
            {
                try
                {
                    if (datas == null || datas.Count == 0)
                    {
                        return true;
                    }
                    IList<object> gcsbj = null; //巡检设备实体
                    // xjNR stays null when no item rows came in, and an empty JSON array is then
                    // sent.
                    IList<object> xjNR = null; //巡检内容

                    if (!((IDictionary<string, object>)Context.Context).ContainsKey("dbh"))
                    {
                        throw new Exception(string.Format("创建点检缺少[Zth.DB.DBHelper]实例！"));
                    }

                    //获取CreatingHandle中的datas值
                    if (allDatas.ContainsKey(typeof(YW_GCSBXJGC)))
                    {
                        gcsbj = allDatas[typeof(YW_GCSBXJGC)];
                    }

                    //获取CreatingHandle中巡检项目集合
                    if (allDatas.ContainsKey(typeof(YW_GCSBXJGC_NR)))
                    {
                        xjNR = allDatas[typeof(YW_GCSBXJGC_NR)];
                    }

                    // Only index 0 is read, so one record is reported even when several were
                    // created together.
                    YW_GCSBXJGC yw_gcsbxjgc = gcsbj[0] as YW_GCSBXJGC;
                    YW_GCSBXX yw_gcsbxx = yw_gcsbxjgc.YW_GCSBXX;

                    String sourceId = yw_gcsbxjgc.Id;//巡检数据内部id
                    String deviceId = yw_gcsbxjgc.GCSB_Id;//设备Id                 

                    DeviceInfo deviceInfo = new DeviceInfo();

                    deviceInfo.DeviceType = "工程设备类";
                    deviceInfo.DeviceCode = yw_gcsbxjgc.GCSB_BM;
                    // The name is copied only when the navigated YW_GCSBXX row matches GCSB_Id;
                    // otherwise DeviceName keeps its default.
                    if (yw_gcsbxx.Id == yw_gcsbxjgc.GCSB_Id)
                    {
                        deviceInfo.DeviceName = yw_gcsbxx.GCSBXX_MC;
                    }
                    // Segments are appended only for non-empty fields, e.g. code "B1" and model
                    // "M2" with no name give "设备编码:B1;设备型号:M2;".
                    deviceInfo.DeviceInfo1 = string.Empty;
                    if (!String.IsNullOrEmpty(yw_gcsbxjgc.GCSB_BM))
                    {
                        deviceInfo.DeviceInfo1 += "设备编码:" + yw_gcsbxjgc.GCSB_BM + ";";
                    }
                    if (!string.IsNullOrEmpty(yw_gcsbxx.GCSBXX_MC))
                    {
                        deviceInfo.DeviceInfo1 += "设备名称:" + deviceInfo.DeviceName + ";";
                    }
                    if (!string.IsNullOrEmpty(yw_gcsbxjgc.GCSB_GGXH))
                    {
                        deviceInfo.DeviceInfo1 += "设备型号:" + yw_gcsbxjgc.GCSB_GGXH + ";";
                    }

                    // Serialized separately, so it travels as an escaped string value inside Para.
                    String deviceInfoStr = JsonConvert.SerializeObject(deviceInfo);

                    List<DeviceInfo_Item> deviceInfoItemList = new List<DeviceInfo_Item>();

                    string deviceInfoItemStr = "[]";
                    if (xjNR != null)
                    {
                        foreach (var p in xjNR)
                        {
                            //增加巡检项目数据
                            MesEF.YW_GCSBXJGC_NR yw_gcsbxjnr = p as MesEF.YW_GCSBXJGC_NR;
                            DeviceInfo_Item tempObj = new DeviceInfo_Item();

                            string categoryType = string.Empty;

                            // Labels follow the fixed order 班前, 班中, 班后, 交接班, comma-joined: only
                            // SFBHJC and SFJJBJC true give "班后,交接班". Each append check has to
                            // precede its assign check, or a lone flag would be added twice.
                            if (yw_gcsbxjnr.SFBQJC == true)
                            {
                                categoryType = "班前";
                            }
                            if (categoryType != "" && yw_gcsbxjnr.SFBZJC == true)
                            {
                                categoryType += ",班中";
                            }
                            if (categoryType == "" && yw_gcsbxjnr.SFBZJC == true)
                            {
                                categoryType = "班中";
                            }
                            if (categoryType != "" && yw_gcsbxjnr.SFBHJC == true)
                            {
                                categoryType += ",班后";
                            }
                            if (categoryType == "" && yw_gcsbxjnr.SFBHJC == true)
                            {
                                categoryType = "班后";
                            }
                            if (categoryType != "" && yw_gcsbxjnr.SFJJBJC == true)
                            {
                                categoryType += ",交接班";
                            }
                            if (categoryType == "" && yw_gcsbxjnr.SFJJBJC == true)
                            {
                                categoryType = "交接班";
                            }

                            // No flag true falls back to "其他", so CategoryType is never empty.
                            if (categoryType == "" || categoryType == string.Empty)
                            {
                                categoryType = "其他";
                            }
                            tempObj.CategoryType = categoryType;
                            tempObj.SourceId = yw_gcsbxjnr.Id;

                            
                            // ItemType defaults to "dx" without a JC_ItemType, otherwise takes its
                            // Remarks.
                            if (yw_gcsbxjnr.JC_ItemType == null)
                            {
                                tempObj.ItemType = "dx";
                            }
                            else
                            {
                                tempObj.ItemType = yw_gcsbxjnr.JC_ItemType.Remarks;
                            }                           
                            // JCNR fills both name and method, and every item gets the fixed
                            // description "检查"; no limits or standard text are sent for these
                            // rows.
                            tempObj.ItemName = yw_gcsbxjnr.JCNR;
                            tempObj.ItemMethod = yw_gcsbxjnr.JCNR;
                            tempObj.ItemDesc = "检查";
                            deviceInfoItemList.Add(tempObj);
                        }
                    }
                    deviceInfoItemStr = JsonConvert.SerializeObject(deviceInfoItemList);

                    // Para carries the record Id, the device Id and the two JSON strings.
                    Para para = new Para();
                    para.sourceId = sourceId;
                    para.deviceId = deviceId;
                    para.deviceInfo = deviceInfoStr;
                    para.deviceInfoItem = deviceInfoItemStr;

                    HttpClientHelper httpHelper = new HttpClientHelper();
                    // The endpoint is the PanoramaUrl app setting plus the CreateInspectionDevice
                    // path; a missing setting leaves only the path.
                    String url = System.Configuration.ConfigurationManager.AppSettings["PanoramaUrl"] + "/api/Interface/CreateInspectionDevice";

                    string httpResults = "200";
                    string parameter = JsonConvert.SerializeObject(para);
                    // The post's outcome does not change the returned value.
                    httpHelper.PostResponse(url, parameter, out httpResults);
                }
                catch (Exception ex)
                {
                }
            }
            return true;
            #endregion
        }
        #region 创建设备巡检项目全景设备之前

        /// <summary>
        /// Guard before storing: throwing stops the creation and true lets it go on; null or empty
        /// datas skip the check.
        /// </summary>
        public bool CreatingHandle(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID)
        {
            if (datas == null || datas.Count == 0)
            {
                return true;
            }
            // The lookup needs the DBHelper under "dbh", so its absence throws.
            if (!((IDictionary<string, object>)Context.Context).ContainsKey("dbh"))
            {
                throw new Exception(string.Format("创建巡检缺少[Zth.DB.DBHelper]实例！"));
            }
            DBHelper dbh = ((IDictionary<string, object>)Context.Context)["dbh"] as DBHelper;
            MesEF.YW_GCSBXJGC main = mainData as MesEF.YW_GCSBXJGC;
            // A stored row with the same GCSB_Id blocks the new one; null from FirstOrDefault lets
            // it pass.
            MesEF.YW_GCSBXJGC mainInfo = dbh.Entities.YW_GCSBXJGC.FirstOrDefault(e => e.GCSB_Id == main.GCSB_Id);
            if (mainInfo != null)
            {
                throw new Exception(string.Format("该巡检设备已经设置巡检项目,请到查询页面选择该设备并进行修改!"));
            }
            return true;
        }

        #endregion


        public int Order
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the dictionary with the "dbh" entry both methods check.
        /// </summary>
        public HandlerContext Context
        {
            get;
            set;
        }


        #endregion
    }
}
