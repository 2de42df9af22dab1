/*
 * Pools the effect objects for skills and buffs, with one SimpleObjectPool per ID created on the
 * first request for that ID. The Get methods reuse a pooled object that still exists. Otherwise
 * they instantiate the prefab inactive, with self-destroying particle stop actions turned off. The
 * Recycle methods return an object to its pool, hide it and parent it under this manager. The
 * first instance becomes Instance and clears all pools when it is destroyed.
 */
using UnityEngine;
using QFramework;
using System.Collections.Generic;

public class SkillEffectPoolManager : MonoBehaviour, IController
{
    // 所有预制体的池子
    public Dictionary<int, SimpleObjectPool<GameObject>> SkillEffectPoolDict;
    // 所有buff预置体的池子
    public Dictionary<int, SimpleObjectPool<GameObject>> BuffEffectPoolDict;
    private SkillSystem _SkillSystem;
    private BuffSystem _BuffSystem;
    public static SkillEffectPoolManager Instance;

    /// <summary>
    /// Later copies destroy themselves, so only the first instance owns the pools.
    /// </summary>
    public void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            SkillEffectPoolDict = new Dictionary<int, SimpleObjectPool<GameObject>>();
            BuffEffectPoolDict = new Dictionary<int, SimpleObjectPool<GameObject>>();
            _SkillSystem = this.GetSystem<SkillSystem>();
            _BuffSystem = this.GetSystem<BuffSystem>();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
            foreach (var pool in SkillEffectPoolDict.Values)
            {
                pool.Clear();
            }
            foreach (var pool in BuffEffectPoolDict.Values)
            {
                pool.Clear();
            }
        }
    }

    public GameObject GetSkillEffect(int skillID)
    {
        // A skill config with no EffectPrefab throws here, unlike buffs, which return null.
        var skillConfig = _SkillSystem.GetSkillConfig(skillID);
        var skillEffect = skillConfig.EffectPrefab;
        if (skillEffect == null)
        {
            throw new System.InvalidOperationException($"Skill {skillID} ({skillConfig.SkillName}) has no EffectPrefab.");
        }

        GameObject result = null;
        if (SkillEffectPoolDict.TryGetValue(skillID, out var pool))
        {
            result = AllocateLiveEffect(pool);
        }
        else
        {
            // 如果池子中没有此技能的预制体直接实例化 并创建一个新的池子
            SkillEffectPoolDict[skillID] = new SimpleObjectPool<GameObject>(
                () => CreatePooledEffect(skillEffect),
                gameObject =>
                {
                    // The recycle callback resets the pooled view from the prefab's
                    // SkillEffectView and then hides the object.
                    var item = skillConfig.EffectPrefab.GetComponent<SkillEffectView>();
                    gameObject.GetComponent<SkillEffectView>().ResetSkillEffect(item);
                    gameObject.SetActive(false);
                });
            result = SkillEffectPoolDict[skillID].Allocate();
        }
        return result;
    }
    public void RecycleSkillEffect(int skillID, GameObject skillEffect)
    {
        // Skips null or inactive objects; because recycling deactivates the object, a second
        // recycle of the same object is ignored.
        if (skillEffect == null || !skillEffect.activeSelf)
        {
            return;
        }

        // The ID must already have a pool from GetSkillEffect, or the dictionary indexer throws
        // KeyNotFoundException.
        SkillEffectPoolDict[skillID].Recycle(skillEffect);
        // Keeps the world position while moving the object back under the manager.
        skillEffect.transform.SetParent(transform, true);
    }
    public GameObject GetBuffEffect(int buffID)
    {
        var buffEffect = _BuffSystem.GetBuffEffect(buffID);
        if (buffEffect == null)
        {
            return null;
        }

        GameObject result = null;
        if (BuffEffectPoolDict.TryGetValue(buffID, out var pool))
        {
            result = AllocateLiveEffect(pool);
        }
        else
        {
            // 如果池子中没有此buff的预制体直接实例化 并创建一个新的池子
            BuffEffectPoolDict[buffID] = new SimpleObjectPool<GameObject>(
                () => CreatePooledEffect(buffEffect),
                gameObject =>
                {
                    gameObject.SetActive(false);
                });
            result = BuffEffectPoolDict[buffID].Allocate();
        }
        return result;
    }
    public void RecycleBuffEffect(int buffID, GameObject buffEffect)
    {
        if (buffEffect == null || !buffEffect.activeSelf)
        {
            return;
        }

        BuffEffectPoolDict[buffID].Recycle(buffEffect);
        buffEffect.transform.SetParent(transform, true);
    }

    private static GameObject AllocateLiveEffect(SimpleObjectPool<GameObject> pool)
    {
        // Recycled Unity objects can become null after scene teardown or external destroy.
        while (pool.CurCount > 0)
        {
            var pooledEffect = pool.Allocate();
            if (pooledEffect != null)
            {
                return pooledEffect;
            }
        }

        // When nothing usable is left, this falls back to the pool's factory, which creates a
        // fresh effect.
        return pool.Allocate();
    }

    private GameObject CreatePooledEffect(GameObject prefab)
    {
        var effect = Instantiate(prefab);
        foreach (var particle in effect.GetComponentsInChildren<ParticleSystem>(true))
        {
            var main = particle.main;
            // Particles set to destroy on stop would destroy the pooled object, so those stop
            // actions are switched to None.
            if (main.stopAction == ParticleSystemStopAction.Destroy)
            {
                main.stopAction = ParticleSystemStopAction.None;
            }
        }

        effect.SetActive(false);
        return effect;
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
