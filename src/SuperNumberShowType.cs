/*
 * Serializable choice of how numbers are shown: English, Chinese or scientific.
 */
using System;

[System.Serializable]
public enum SuperNumberShowType
{
    English = 0,
    Chinese = 1,
    Scientific = 2
}
