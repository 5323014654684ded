// 宿主程序框架库的替身（stand-in）：只含本插件调用的类型和成员，界面类均为普通类，消息框与等待窗只打印文字。
using System;
using System.Collections.Generic;

namespace Nova.SampleFrameWork.Common
{
    /// <summary>
    /// 单例基类
    /// </summary>
    public class NormalSingleton<T> where T : new()
    {
        public static T Instance { get; } = new T();
    }

    public static class LangStrResource
    {
        public static LangStrMode ModeBase { get; } = new LangStrMode();
    }

    public class LangStrMode
    {
        /// <summary>
        /// 替身只有一种语言，返回原文
        /// </summary>
        public string GetLangStrEx(string text, string key)
        {
            return text;
        }
    }
}

namespace Singleton
{
    /// <summary>
    /// 与 Nova.SampleFrameWork.Common.NormalSingleton 共用同一个实例
    /// </summary>
    public class NormalSingleton<T> : Nova.SampleFrameWork.Common.NormalSingleton<T> where T : new()
    {
    }
}

namespace Nova.SampleFrameWork.Utilities
{
    public class KeyAndValue
    {
        public int Key { get; set; }
        public object Value { get; set; }
        public string DispalyName { get; set; }
    }
}

namespace Nova.SampleFrameWork.UI.Wpf.Controls
{
    public class NovaTextBlock
    {
        public bool IsError { get; set; }
    }

    public class NovaComboBox
    {
        public bool IsError { get; set; }
    }
}

namespace Controls.MessageBox
{
    public static class NovaMessageBox
    {
        public static void Show(string text)
        {
            Console.WriteLine("[消息] " + text);
        }

        public static void ShowError(string text)
        {
            Console.WriteLine("[错误] " + text);
        }
    }
}

namespace Nova.Base.SplashToWPF
{
    public class WaitWindow
    {
    }

    public static class Splasher
    {
        public static string Status { get; set; }

        public static void Show(Type windowType, bool isTopmost, object owner)
        {
            Console.WriteLine("[{0}] {1}", windowType.Name, Status);
        }

        public static void Close()
        {
            Console.WriteLine("[等待窗] 关闭");
        }
    }
}

namespace SI.ControllerMode.Equipment
{
    public class SelectedEquipmentManager
    {
        /// <summary>
        /// 宿主中当前选中的设备
        /// </summary>
        public List<object> SelectedEquipmentList { get; } = new List<object>();
    }
}
