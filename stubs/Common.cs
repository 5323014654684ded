// 宿主程序库的替身（stand-in）：只含本插件调用的类型和成员，宿主本身不在此处。
using System;

namespace Common.Public.Enums
{
    /// <summary>
    /// 芯片插件对应的接收卡频点版本
    /// </summary>
    public enum FreVerionEnum
    {
        Ver2_1,
        Fre6Bit
    }
}

namespace Common.Log
{
    public enum ErrLevel
    {
        DEBUG,
        ERROR,
        FATAL
    }

    public class MsgInfo
    {
        public string Caption { get; set; }
        public string Content { get; set; }
        public ErrLevel ErrLevel { get; set; }
    }

    public static class LogHelper
    {
        /// <summary>
        /// 替身只把日志打印到控制台
        /// </summary>
        public static void WriteLog(MsgInfo msg)
        {
            Console.WriteLine("[{0}] {1}: {2}", msg.ErrLevel, msg.Caption, msg.Content);
        }
    }
}

namespace Common.SmartSetting.CommonData
{
    /// <summary>
    /// 智能设置步骤参数
    /// </summary>
    public class AutoSetStepParam
    {
    }
}

namespace Common.Params
{
    public class ConstValue : Nova.SampleFrameWork.Common.NormalSingleton<ConstValue>
    {
        /// <summary>
        /// 宿主是否正在编辑参数
        /// </summary>
        public bool IsEditing { get; set; }
    }
}
