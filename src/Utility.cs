/*
 * Shared helper reached through QFramework's IUtility. It attaches EventTrigger callbacks, rolls
 * integer chance checks, picks and shuffles list elements, and formats SuperNumber values for
 * display. GetMultiplyRandomFromArray builds on GetRandomTFromArray by adding each pick to the
 * exclusion list it passes on the next round.
 */
using System;
using System.Collections.Generic;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class Utility : IUtility
{
    /// <summary>
    /// 为一个已有的Trigger添加响应方法
    /// </summary>
    /// <param name="trigger">挂载Trigger的物体</param>
    /// <param name="eventType">响应事件类型</param>
    /// <param name="callback">响应回调函数</param>
    public void AddEventTrigger(EventTrigger trigger, EventTriggerType eventType,
        UnityEngine.Events.UnityAction<BaseEventData> callback)
    {
        // 创建一个新的条目
        EventTrigger.Entry entry = new EventTrigger.Entry { eventID = eventType };
        // 将回调函数添加到条目中
        entry.callback.AddListener(callback);
        // 将条目添加到触发器中
        trigger.triggers.Add(entry);
    }
    
    /// <summary>
    /// 判断一个事件是否通过
    /// </summary>
    /// <param name="threshold">能通过的最大阈值</param>
    /// <param name="min">事件最小触发概率</param>
    /// <param name="max">事件最大触发概率</param>
    /// <returns></returns>
    public bool IsSuccessTrigger(int threshold, int min, int max)
    {
        // Unity's integer Random.Range excludes max. With min 0, max 100 and threshold 30, the
        // roll covers 0–99 and passes for 30 of those values, a 30% chance. A threshold of 0 or
        // less never passes, and 100 or more always does.
        return Random.Range(min, max) < threshold;
    }

    /// <summary>
    /// 判断一个百分比事件是否通过(0~100)
    /// </summary>
    /// <param name="threshold">能通过的最大阈值</param>
    public bool IsSuccessTrigger(int threshold)
    {
        return IsSuccessTrigger(threshold, 0, 100);
    }
    /// <summary>
    /// 随机获取T随机元素(不重复)
    /// </summary>
    /// <param name="targetList">要随机的数组</param>
    /// <param name="excludedList">要排除的元素的数组</param>
    /// <param name="result">随机后的结果</param>
    public int GetRandomTFromArray<T>(List<T> targetList, List<T> excludedList, out T result)
    {
        // Builds a filtered copy, so neither input list is changed. A null excludedList excludes
        // nothing.
        List<T> list = new List<T>();
        foreach (var item in targetList)
        {
            if (excludedList == null || !excludedList.Contains(item))
            {
                list.Add(item);
            }
        }

        // Returns 0 with default(T) when targetList is empty or every element is excluded.
        // Otherwise it returns 1 with the pick.
        if (list.Count == 0)
        {
            result = default(T);
            return 0;
        }

        // Each remaining element is equally likely to be chosen.
        int index = Random.Range(0, list.Count);
        result = list[index];
        return 1;
    }

    public void ShuffleList<T>(List<T> list)
    {
        System.Random rng = new System.Random();
        int n = list.Count;
        // Fisher–Yates shuffle: n walks down from the end, and each slot is swapped with a random
        // index from 0 to n inclusive, so every order is equally likely. A fresh System.Random is
        // created on each call.
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
    public T[] GetMultiplyRandomFromArray<T>(int count, List<T> targetList)
    {
        List<T> list = new List<T>();
        List<T> excludedList = new List<T>();
        // Exclusion uses Contains, so picking one value also removes every equal duplicate in
        // targetList. When fewer than count distinct values are available, the returned array is
        // shorter than count.
        for (int i = 0; i < count; i++)
        {
            T result;
            if (GetRandomTFromArray(targetList, excludedList, out result) == 1)
            {
                excludedList.Add(result);
                list.Add(result);
            }
        }

        return list.ToArray();
    }

    /// <summary>
    /// 显示经过格式化后的超级数字符串
    /// </summary>
    /// <param name="sn">要显示的超级数</param>
    /// <param name="numberShowType">数字格式化类型</param>
    public string GetSuperNumberString(SuperNumber sn, SuperNumberShowType numberShowType)
    {
        switch (numberShowType)
        {
            case SuperNumberShowType.English:
                return sn.ToEnglishString(2);
            case SuperNumberShowType.Chinese:
                string text = sn.ToChineseString(2);
                Locale locale = LocalizationSettings.SelectedLocale;
                // Only the Korean locale swaps each Chinese large-number unit for its Korean
                // counterpart. Every other locale keeps the Chinese text.
                if (locale != null && locale.Identifier.Code == "ko")
                {
                    return text.Replace("万", "만").Replace("亿", "억").Replace("兆", "조")
                        .Replace("京", "경").Replace("垓", "해").Replace("秭", "자")
                        .Replace("穰", "양").Replace("沟", "구").Replace("涧", "간")
                        .Replace("正", "정").Replace("载", "재");
                }

                return text;

            case SuperNumberShowType.Scientific:
                return sn.ToScientificNotation(0, 8);
        }

        // Reached for any show type the switch does not handle.
        return sn.ToString();
    }
}
