/*
 * Serializable record pairing a topic with key strings for title, steps and result; enabled by
 * default.
 */
using System;
using UnityEngine;

/// <summary>
/// 将「主题 + 本地化键」收拢成一条配置。
/// </summary>
[Serializable]
public class GuidanceLesson
{
    public GuidanceTopic Topic;
    public string TitleKey;
    public string[] StepKeys;
    public string ResultKey;
    public bool Enabled = true;
}
