/*
 * Holds the delegates that a separately loaded hotfix layer registers, and routes events, UI-input
 * queries and tips through them. Each method copies its delegate into a local first, so the null
 * check and the call use the same delegate.
 */
using System;
using UnityEngine;

namespace HunterNet
{
    /// <summary>与热更层的接口：热更层加载后注册这些处理。</summary>
    internal static class HotfixBridge
    {
        /// <summary>事件处理 (kind, json)</summary>
        internal static Action<string, string> Handler;
        /// <summary>热更 UI 是否占着输入</summary>
        internal static Func<bool> UiInputActive;
        /// <summary>提示条</summary>
        internal static Action<string> TipHandler;

        /// <summary>把事件交给热更层；热更层没加载时抛异常。</summary>
        internal static void RequestEvent(string kind, string json)
        {
            var handler = Handler;
            if (handler == null) throw new InvalidOperationException("热更层未加载：" + kind);
            handler(kind, json);
        }

        internal static bool IsUiInputActive()
        {
            var active = UiInputActive;
            // With nothing registered, the hotfix UI is taken to hold no input.
            return active != null && active();
        }

        internal static void Tip(string text)
        {
            var tip = TipHandler;
            if (tip != null) tip(text);
            else Debug.Log(text);
        }
    }
}
