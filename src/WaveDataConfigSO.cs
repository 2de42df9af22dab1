/*
 * Data asset for one wave: enemy count bounds, enemy level, the pool of enemy IDs it uses, and a
 * boss ID.
 */
using UnityEngine;

public class WaveDataConfigSO : ScriptableObject
{
    public int WaveID;                          //波次的ID
    public string WaveName;                    //波次名字
    public int WaveEnemyUpperLimit;                  //波次最高敌人数量
    public int WaveEnemyLowerLimit;                  //波次最低敌人数量
    public int WaveEnemyLevel;                  //波次敌人等级
    public int[] WaveEnemyPool;              //当前波次敌人池子
    public int WaveBoss;                        //当前波次boss——ID
}
