/*
 * Refuses duplicate YW_GYSBJSDJGC records and, once one is created, reports it with its
 * YW_GYSBJSDJGC_NR item rows to an outside service as a 工艺设备类 device. CreatingHandle uses the
 * DBHelper under "dbh" in the handler context and throws when a stored row has the same GYSB_Id,
 * which stops the creation. CreatedHandle reads the first YW_GYSBJSDJGC and all item rows from
 * allDatas and takes the name from the linked YW_GYSBTZ. It builds a DeviceInfo and a
 * DeviceInfo_Item list, nests both as JSON strings in a Para, and posts it to the CreateSpotDevice
 * path under the PanoramaUrl app setting.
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
    [Handler.Attribute.HandlerAttribute(For = "YW_GYSBJSDJGC", Flag = HandleFlag.Service)]
    public class YW_GYSBJSDJGC_Create : ICreateHandler, IHandler
    {
        #region ICreateHandler 成员

        /// <summary>
        /// Returns true on every path that finishes; its work is the outbound post built from
        /// allDatas.
        /// </summary>
        public bool CreatedHandle(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID)
        {
            #region 创建点检项目全景设备

            //获取datas和mainData
            if (allDatas[typeof(YW_GYSBJSDJGC)].Count > 0)
            {
                try
                {
                    if (datas == null || datas.Count == 0)
                    {
                        return true;
                    }
                    IList<object> gysbj = null; //点检工艺设备实体
                    // djNR stays null without item rows, and then an empty JSON array is sent.
                    IList<object> djNR = null; //点检内容

                    if (!((IDictionary<string, object>)Context.Context).ContainsKey("dbh"))
                    {
                        throw new Exception(string.Format("创建点检缺少[Zth.DB.DBHelper]实例！"));
                    }

                    //获取CreatingHandle中的datas值
                    if (allDatas.ContainsKey(typeof(YW_GYSBJSDJGC)))
                    {
                        gysbj = allDatas[typeof(YW_GYSBJSDJGC)];
                    }

                    //获取CreatingHandle中点检项目集合
                    if (allDatas.ContainsKey(typeof(YW_GYSBJSDJGC_NR)))
                    {
                        djNR = allDatas[typeof(YW_GYSBJSDJGC_NR)];
                    }

                    // Only index 0 is read, so sourceId and deviceId come from the first record
                    // even if several were created together.
                    YW_GYSBJSDJGC yw_gysbjsdjgc = gysbj[0] as YW_GYSBJSDJGC;
                    YW_GYSBTZ yw_gysbtz = yw_gysbjsdjgc.YW_GYSBTZ;

                    String sourceId = yw_gysbjsdjgc.Id;//点检数据内部id
                    String deviceId = yw_gysbjsdjgc.GYSB_Id;//设备Id                 

                    DeviceInfo deviceInfo = new DeviceInfo();

                    deviceInfo.DeviceType = "工艺设备类";
                    deviceInfo.DeviceCode = yw_gysbjsdjgc.GYSB_BM;
                    // DeviceName is set only when the linked YW_GYSBTZ row is the one GYSB_Id
                    // names; otherwise it keeps its default.
                    if (yw_gysbtz.Id == yw_gysbjsdjgc.GYSB_Id)
                    {
                        deviceInfo.DeviceName = yw_gysbtz.GYSB_MC;
                    }
                    // Segments are appended only for non-empty fields: GYSB_BM "B1", GYSB_MC
                    // "Press" and GYSB_GGXH "M2" give "设备编码:B1;设备名称:Press;设备型号:M2;".
                    deviceInfo.DeviceInfo1 = string.Empty;
                    if (!String.IsNullOrEmpty(yw_gysbjsdjgc.GYSB_BM))
                    {
                        deviceInfo.DeviceInfo1 += "设备编码:" + yw_gysbjsdjgc.GYSB_BM + ";";
                    }
                    if (!string.IsNullOrEmpty(yw_gysbtz.GYSB_MC))
                    {
                        deviceInfo.DeviceInfo1 += "设备名称:" + deviceInfo.DeviceName + ";";
                    }
                    if (!string.IsNullOrEmpty(yw_gysbjsdjgc.GYSB_GGXH))
                    {
                        deviceInfo.DeviceInfo1 += "设备型号:" + yw_gysbjsdjgc.GYSB_GGXH + ";";
                    }

                    // DeviceInfo travels as a JSON string inside Para, so it appears escaped in
                    // the posted body.
                    String deviceInfoStr = JsonConvert.SerializeObject(deviceInfo);                   

                    List<DeviceInfo_Item> deviceInfoItemList = new List<DeviceInfo_Item>();

                    string deviceInfoItemStr = "[]";
                    if (djNR != null)
                    {
                        foreach (var p in djNR)
                        {
                            //增加点检项目数据
                            MesEF.YW_GYSBJSDJGC_NR yw_gysbjsnr = p as MesEF.YW_GYSBJSDJGC_NR;
                            DeviceInfo_Item tempObj = new DeviceInfo_Item();

                            string categoryType = string.Empty;

                            // Labels come in fixed order and are comma-joined: SFBQJC, SFBZJC and
                            // SFJJBJC true give "班前,班中,交接班". Each append check must precede its
                            // assign check; swapped, a lone flag would be set and then appended
                            // again.
                            if (yw_gysbjsnr.SFBQJC == true)
                            {
                                categoryType = "班前";
                            }
                            if (categoryType != "" && yw_gysbjsnr.SFBZJC == true)
                            {
                                categoryType += ",班中";
                            }
                            if (categoryType == "" && yw_gysbjsnr.SFBZJC == true)
                            {
                                categoryType = "班中";
                            }
                            if (categoryType != "" && yw_gysbjsnr.SFBHJC == true)
                            {
                                categoryType += ",班后";
                            }
                            if (categoryType == "" && yw_gysbjsnr.SFBHJC == true)
                            {
                                categoryType = "班后";
                            }
                            if (categoryType != "" && yw_gysbjsnr.SFJJBJC == true)
                            {
                                categoryType += ",交接班";
                            }
                            if (categoryType == "" && yw_gysbjsnr.SFJJBJC == true)
                            {
                                categoryType = "交接班";
                            }

                            // With no flag true the label becomes "其他", so CategoryType is never
                            // empty.
                            if (categoryType == "" || categoryType == string.Empty)
                            {
                                categoryType = "其他";
                            }
                            tempObj.CategoryType = categoryType;
                            tempObj.SourceId = yw_gysbjsnr.Id;

                            // ItemType is "dx" without a JC_ItemType, else the type's Remarks
                            // text.
                            if (yw_gysbjsnr.JC_ItemType == null)
                            {
                                tempObj.ItemType = "dx";
                            }
                            else
                            {
                                tempObj.ItemType = yw_gysbjsnr.JC_ItemType.Remarks;
                            }
                            // Unlike the engineering handler, ItemName is not overwritten later.
                            if (yw_gysbjsnr.JC_DJJXLX != null)
                            {
                                tempObj.ItemName = yw_gysbjsnr.JC_DJJXLX.DJJXLX_MC;
                            }

                            // ItemMethod joins CKBZ with the limits: CKBZ "A", SX "10" and XX "2"
                            // give "A;上限:10;下限:2;", while SX alone gives "A;上限:10;".
                            string upperlowerMessage = string.Empty;
                            if (!string.IsNullOrEmpty(yw_gysbjsnr.SX))
                            {
                                upperlowerMessage = upperlowerMessage + ";上限:" + yw_gysbjsnr.SX + ";";
                            }
                            if (!string.IsNullOrEmpty(yw_gysbjsnr.XX))
                            {
                                upperlowerMessage = upperlowerMessage + "下限:" + yw_gysbjsnr.XX + ";";
                            }
                            tempObj.ItemMethod = yw_gysbjsnr.CKBZ + upperlowerMessage;
                            // SBXJYD goes only to the description; without a JC_DJJXLX the item is
                            // sent with no name set.
                            tempObj.ItemDesc = yw_gysbjsnr.SBXJYD;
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
                    // The endpoint is the PanoramaUrl app setting plus the CreateSpotDevice path;
                    // a missing setting leaves only the path.
                    String url = System.Configuration.ConfigurationManager.AppSettings["PanoramaUrl"] + "/api/Interface/CreateSpotDevice";

                    string httpResults = "200";
                    string parameter = JsonConvert.SerializeObject(para);
                    // The post's outcome does not change what this method returns.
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
        /// Guard before storing: throwing stops the creation and true lets it proceed; null or
        /// empty datas skip the check.
        /// </summary>
        public bool CreatingHandle(Type type, IList<object> datas, object mainData, IDictionary<Type, IList<object>> allDatas, string userID)
        {
            if (datas == null || datas.Count == 0)
            {
                return true;
            }
            // Without the "dbh" entry the lookup below cannot run, so this throws.
            if (!((IDictionary<string, object>)Context.Context).ContainsKey("dbh"))
            {
                throw new Exception(string.Format("创建点检缺少[Zth.DB.DBHelper]实例！"));
            }
            DBHelper dbh = ((IDictionary<string, object>)Context.Context)["dbh"] as DBHelper;
            MesEF.YW_GYSBJSDJGC main = mainData as MesEF.YW_GYSBJSDJGC;
            // Any stored row with the same GYSB_Id blocks the new one; FirstOrDefault yields null
            // when none exists, which lets creation go on.
            MesEF.YW_GYSBJSDJGC mainInfo = dbh.Entities.YW_GYSBJSDJGC.FirstOrDefault(e => e.GYSB_Id == main.GYSB_Id);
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
