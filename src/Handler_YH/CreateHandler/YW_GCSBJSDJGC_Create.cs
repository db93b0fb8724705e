/*
 * Refuses duplicate YW_GCSBJSDJGC records and, once one is created, reports it with its
 * YW_GCSBJSDJGC_NR item rows to an outside service. CreatingHandle runs first: it takes the
 * DBHelper kept under "dbh" in the handler context and throws when a stored row already has the
 * same GCSB_Id, which stops the creation. CreatedHandle then reads the first YW_GCSBJSDJGC and all
 * item rows from allDatas. It turns them into a DeviceInfo and a DeviceInfo_Item list, nests both
 * as JSON strings in a Para, and posts that as JSON to the CreateSpotDevice path under the
 * PanoramaUrl app setting. The handler context is the only state the two methods share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Handler;
using Handler.CreateHandler;
using MesEF;
using System.Data.Entity;
using Zth.DB;
using Handler.Attribute;
using Handler_YH.Models;
using Newtonsoft.Json;
using Handler_YH.Helper;
using System.Net.Http;

namespace Handler_YH.CreateHandler
{
    using DBHelper = Zth.DB.DBHelper;
    [Handler.Attribute.HandlerAttribute(For = "YW_GCSBJSDJGC", Flag = HandleFlag.Service)]
    public class YW_GCSBJSDJGC_Create : ICreateHandler, IHandler
    {
        #region ICreateHandler 成员

        /// <summary>
        /// Returns true on every path that finishes; its work is the outbound post built from
        /// allDatas, not a change to the records passed in.
        /// </summary>
        public bool CreatedHandle(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID)
        {
            #region 创建点检项目全景设备

            //获取datas和mainData
            if (allDatas[typeof(YW_GCSBJSDJGC)].Count > 0)
            {               
                try
                {
                    if (datas == null || datas.Count == 0)
                    {
                        return true;
                    }
                    // Both lists come from allDatas rather than from datas; djNR stays null when
                    // no item rows were submitted, and then an empty JSON array is sent.
                    IList<object> gcsbj = null; //点检工程设备实体
                    IList<object> djNR = null; //点检内容

                    if (!((IDictionary<string, object>)Context.Context).ContainsKey("dbh"))
                    {
                        throw new Exception(string.Format("创建点检缺少[Zth.DB.DBHelper]实例！"));
                    }
             
                    //获取CreatingHandle中的datas值
                    if (allDatas.ContainsKey(typeof(YW_GCSBJSDJGC)))
                    {
                        gcsbj = allDatas[typeof(YW_GCSBJSDJGC)];
                    }

                    //获取CreatingHandle中点检项目集合
                    if (allDatas.ContainsKey(typeof(YW_GCSBJSDJGC_NR)))
                    {
                        djNR = allDatas[typeof(YW_GCSBJSDJGC_NR)];
                    }

                    // Only index 0 is read, so sourceId and deviceId come from the first record
                    // even if several were created together.
                    YW_GCSBJSDJGC yw_gcsbjsdjgc = gcsbj[0] as YW_GCSBJSDJGC;
                    YW_GCSBXX yw_gcsbxx = yw_gcsbjsdjgc.YW_GCSBXX;

                    String sourceId = yw_gcsbjsdjgc.Id;//点检数据内部id
                    String deviceId = yw_gcsbjsdjgc.GCSB_Id;//设备Id                 

                    DeviceInfo deviceInfo = new DeviceInfo();

                    deviceInfo.DeviceType = "工程设备类";
                    deviceInfo.DeviceCode = yw_gcsbjsdjgc.GCSB_BM;
                    // DeviceName is set only when the navigated YW_GCSBXX row is the one GCSB_Id
                    // names; otherwise it keeps its default.
                    if (yw_gcsbxx.Id == yw_gcsbjsdjgc.GCSB_Id)
                    {
                        deviceInfo.DeviceName = yw_gcsbxx.GCSBXX_MC;                        
                    }
                    // DeviceInfo1 joins labelled segments, each ending in ';': code "B1", name
                    // "Pump" and model "M2" give "设备编码:B1;设备名称:Pump;设备型号:M2;", and an empty field
                    // just drops its segment.
                    deviceInfo.DeviceInfo1 = string.Empty;
                    if (!String.IsNullOrEmpty(yw_gcsbjsdjgc.GCSB_BM))
                    {
                        deviceInfo.DeviceInfo1 += "设备编码:" + yw_gcsbjsdjgc.GCSB_BM + ";";
                    }
                    if (!string.IsNullOrEmpty(yw_gcsbxx.GCSBXX_MC))
                    {
                        deviceInfo.DeviceInfo1 +="设备名称:"+deviceInfo.DeviceName+";";
                    }
                    if (!string.IsNullOrEmpty(yw_gcsbjsdjgc.GCSB_GGXH))
                    {
                        deviceInfo.DeviceInfo1 += "设备型号:" + yw_gcsbjsdjgc.GCSB_GGXH + ";";
                    }

                    // DeviceInfo is serialized on its own, so Para carries it as a JSON string
                    // that ends up escaped inside the outer body.
                    String deviceInfoStr = JsonConvert.SerializeObject(deviceInfo);

                    List<DeviceInfo_Item> deviceInfoItemList = new List<DeviceInfo_Item>();

                    string deviceInfoItemStr = "[]";
                    if (djNR != null)
                    {
                        foreach (var p in djNR)
                        {                            
                            //增加点检项目数据
                            MesEF.YW_GCSBJSDJGC_NR yw_gcsbjsnr = p as MesEF.YW_GCSBJSDJGC_NR;
                            DeviceInfo_Item tempObj = new DeviceInfo_Item();                            

                            string categoryType = string.Empty;

                            // Each flag adds one shift label in fixed order, comma-joined: SFBQJC
                            // and SFBHJC true give "班前,班后"; SFBZJC and SFJJBJC give "班中,交接班". Each
                            // append check must stay before its assign check; swapped, a lone
                            // SFBZJC would first set "班中" and then append ",班中" again.
                            if (yw_gcsbjsnr.SFBQJC == true)
                            {
                                categoryType = "班前";
                            }
                            if (categoryType != "" && yw_gcsbjsnr.SFBZJC == true)
                            {
                                categoryType += ",班中";
                            }
                            if (categoryType == "" && yw_gcsbjsnr.SFBZJC == true)
                            {
                                categoryType = "班中";
                            }
                            if (categoryType != "" && yw_gcsbjsnr.SFBHJC == true)
                            {
                                categoryType += ",班后";
                            }
                            if (categoryType == "" && yw_gcsbjsnr.SFBHJC == true)
                            {
                                categoryType = "班后";
                            }
                            if (categoryType != "" && yw_gcsbjsnr.SFJJBJC == true)
                            {
                                categoryType += ",交接班";
                            }
                            if (categoryType == "" && yw_gcsbjsnr.SFJJBJC == true)
                            {
                                categoryType = "交接班";
                            }

                            // With no flag true the label falls back to "其他", so CategoryType is
                            // never empty.
                            if (categoryType == "" || categoryType == string.Empty)
                            {
                                categoryType = "其他";
                            }
                            tempObj.CategoryType = categoryType;
                            tempObj.SourceId = yw_gcsbjsnr.Id;                            

                            // A missing JC_ItemType gives ItemType "dx"; otherwise the type's
                            // Remarks text is sent.
                            if (yw_gcsbjsnr.JC_ItemType == null)
                            {
                                tempObj.ItemType = "dx";
                            }
                            else
                            {
                                tempObj.ItemType = yw_gcsbjsnr.JC_ItemType.Remarks;
                            }
                            if (yw_gcsbjsnr.JC_DJJXLX != null)
                            {
                                tempObj.ItemName = yw_gcsbjsnr.JC_DJJXLX.DJJXLX_MC;
                            }                            

                            // ItemMethod is CKBZ followed by the limits: CKBZ "A", SX "10" and XX
                            // "2" give "A;上限:10;下限:2;", XX alone gives "A下限:2;", and no limits
                            // leave CKBZ as is.
                            string upperlowerMessage = string.Empty;
                            if (!string.IsNullOrEmpty(yw_gcsbjsnr.SX))
                            {
                                upperlowerMessage = upperlowerMessage + ";上限:" + yw_gcsbjsnr.SX+";";
                            }
                            if (!string.IsNullOrEmpty(yw_gcsbjsnr.XX))
                            {
                                upperlowerMessage = upperlowerMessage + "下限:" + yw_gcsbjsnr.XX + ";";
                            }                            
                            tempObj.ItemMethod = yw_gcsbjsnr.CKBZ+upperlowerMessage;
                            tempObj.ItemName = yw_gcsbjsnr.SBXJYD;
                            tempObj.ItemDesc = yw_gcsbjsnr.SBXJYD;
                            deviceInfoItemList.Add(tempObj);
                        }
                    }
                    deviceInfoItemStr = JsonConvert.SerializeObject(deviceInfoItemList);

                    // Para pairs the record Id and device Id with the two JSON strings built
                    // above.
                    Para para = new Para();
                    para.sourceId = sourceId;
                    para.deviceId = deviceId;
                    para.deviceInfo = deviceInfoStr;
                    para.deviceInfoItem = deviceInfoItemStr;

                    HttpClientHelper httpHelper = new HttpClientHelper();
                    // The endpoint is the PanoramaUrl app setting plus a fixed path; a missing
                    // setting leaves just the path, since concatenating null adds nothing.
                    String url = System.Configuration.ConfigurationManager.AppSettings["PanoramaUrl"] + "/api/Interface/CreateSpotDevice";

                    string httpResults = "200";                    

                    string parameter = JsonConvert.SerializeObject(para);
                    // The post's outcome does not change the value this method returns.
                    httpHelper.PostResponse(url, parameter, out httpResults);
                }
                catch (Exception ex)
                {
                }
            }
            return true;
            #endregion
        }
        #region 创建点检项目全景设备之前

        /// <summary>
        /// Runs before anything is stored and acts as a guard: returning true lets creation go on,
        /// throwing stops it. Null or empty datas skip the check entirely.
        /// </summary>
        public bool CreatingHandle(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID)
        {
            if (datas == null || datas.Count == 0)
            {
                return true;
            }
            // The lookup below needs the DBHelper under "dbh", so its absence is an error rather
            // than a pass.
            if (!((IDictionary<string, object>)Context.Context).ContainsKey("dbh"))
            {
                throw new Exception(string.Format("创建点检缺少[Zth.DB.DBHelper]实例！"));
            }
            DBHelper dbh = ((IDictionary<string, object>)Context.Context)["dbh"] as DBHelper;
            MesEF.YW_GCSBJSDJGC main = mainData as MesEF.YW_GCSBJSDJGC;
            // Any stored row with the same GCSB_Id blocks the new one; FirstOrDefault yields null
            // when none exists, the only case that gets past this check.
            MesEF.YW_GCSBJSDJGC mainInfo = dbh.Entities.YW_GCSBJSDJGC.FirstOrDefault(e => e.GCSB_Id == main.GCSB_Id);
            if (mainInfo != null)
            {
                throw new Exception(string.Format("该点检设备已经设置点检项目,请到查询页面选择该设备并进行修改!"));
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
        /// Holds the dictionary whose "dbh" entry both methods look up.
        /// </summary>
        public HandlerContext Context
        {
            get;
            set;
        }

        #endregion
    }
}
