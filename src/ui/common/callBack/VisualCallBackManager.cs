using System.Collections.Generic;

namespace Scorerol.ui.common.callBack
{
    /// <summary>
    /// 画面更新の通知先を管理する。サービスやパネルはキーを指定してビューに再描画を依頼する。
    /// </summary>
    public static class VisualCallBackManager
    {
        public enum Keys
        {
            RefreshScore,
            RefreshHScroll,
            RefreshChSetting,
            RefreshEditMode,
            RefreshEditTool,
            RefreshLanguage,
            RefreshTempo,
            RefreshTrackType
        }

        public delegate void CallBackFunc();

        private static Dictionary<Keys, List<CallBackFunc>> callBacks = new Dictionary<Keys, List<CallBackFunc>>();

        public static void Add(Keys key, CallBackFunc func)
        {
            if (!callBacks.ContainsKey(key))
            {
                callBacks[key] = new List<CallBackFunc>();
            }
            callBacks[key].Add(func);
        }

        /// <summary>
        /// Delegates are equal when method and target are, so a new delegate of the same method
        /// removes the one that was added.
        /// </summary>
        public static void Remove(Keys key, CallBackFunc func)
        {
            if (callBacks.ContainsKey(key))
            {
                callBacks[key].Remove(func);
            }
        }

        /// <summary>
        /// Calls the functions in the order they were added. It runs over a copy of the list,
        /// because a callback may add or remove callbacks (a helper swapped in RefreshEditMode).
        /// </summary>
        public static void Invoke(Keys key)
        {
            if (!callBacks.ContainsKey(key))
            {
                return;
            }
            foreach (CallBackFunc func in callBacks[key].ToArray())
            {
                func();
            }
        }
    }
}
