using System;
using Zth.Helpers;

namespace Handler_YH.Models
{
    /// <summary>
    /// The device header sent to the external service. It is serialized separately and nested as a
    /// string in Para.deviceInfo.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 设备编码
        /// </summary>
        public string DeviceCode { get; set; }
        /// <summary>
        /// 设备描述
        /// </summary>
        public string DeviceInfo1 { get; set; }
    }

    /// <summary>
    /// One check item in the pushed list. Unit and OrderNum are never set by the handlers, so they
    /// go out as null and 0.
    /// </summary>
    public class DeviceInfo_Item
    {
        public string SourceId { get; set; }
        /// <summary>
        /// 班次类型
        /// </summary>
        public string CategoryType { get; set; }
        /// <summary>
        /// 检查项目含义
        /// </summary>
        public string ItemName { get; set; }
        /// <summary>
        /// 检查项目类型
        /// </summary>
        public string ItemType { get; set; }
        /// <summary>
        /// 检查项目详细内容
        /// </summary>
        public string ItemDesc { get; set; }
        /// <summary>
        /// 检查项参考标准
        /// </summary>
        public string ItemMethod { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// 检查项目顺序
        /// </summary>
        public Int32 OrderNum { get; set; }
    }

    /// <summary>
    /// The request body. Its lowercase property names become the JSON keys the service receives.
    /// deviceInfo and deviceInfoItem are pre-serialized JSON strings.
    /// </summary>
    public class Para
    {
        public string sourceId { get; set; }
        public string deviceId { get; set; }
        public string deviceInfo { get; set; }
        public string  deviceInfoItem { get; set; }
    } 
}
