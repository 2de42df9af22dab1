/*
 * Shows one pooled slot per active soul skill. Slots for the saved active skills are built in
 * Start, and a ModifySoulSkillActiviable event then adds or releases a slot. ActiveSoulSkillDict
 * maps each skill ID to its slot, and a second slot for an ID already in it is never created. The
 * pool is built in Awake, so it exists before Start fills it, and it is cleared when this object
 * is destroyed.
 */
using QFramework;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

public class ActiveSoulSkillView : MonoBehaviour, IController
{
    public GameObject SoulSkillPrefab;
    public Dictionary<int, ActiveSoulSkillSlotView> ActiveSoulSkillDict = new Dictionary<int, ActiveSoulSkillSlotView>();
    public IObjectPool<GameObject> SoulSkillObjectPool;

    private SkillSystem _SkillSystem;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    private void Awake()
    {
        _SkillSystem = this.GetSystem<SkillSystem>();

        // The arguments are the create, get, release and destroy callbacks, collection checking
        // switched on (releasing an object already in the pool throws), a default capacity of 10
        // and a maximum pool size of 10000.
        SoulSkillObjectPool = new ObjectPool<GameObject>(
            CreateItem, OnGet, OnRelease, OnDestroyItem, true, 10, 10000);
    }

    private void Start()
    {
        HeroSaveData heroSaveData = this.SendQuery(new HeroSaveQuery());
        List<SkillInstance> activeSoulSkills = heroSaveData.ActiveSoulSkills;
        for (var i = 0; i < activeSoulSkills.Count; i++)
        {
            GameObject slotObj = SoulSkillObjectPool.Get();
            ActiveSoulSkillSlotView slotView = slotObj.GetComponent<ActiveSoulSkillSlotView>();
            slotView.SetView(activeSoulSkills[i].SkillID);

            // Add throws if the saved list holds the same SkillID twice.
            ActiveSoulSkillDict.Add(activeSoulSkills[i].SkillID, slotView);
        }

        this.RegisterEvent<ModifySoulSkillActiviable>((e) =>
        {
            // An activation for an ID that already has a slot does nothing, and so does a
            // deactivation for an ID with no slot.
            if (e.IsActive == true && ActiveSoulSkillDict.ContainsKey(e.ActiveSoulSkillID) == false)
            {
                GameObject slotObj = SoulSkillObjectPool.Get();
                ActiveSoulSkillSlotView slotView = slotObj.GetComponent<ActiveSoulSkillSlotView>();
                slotView.SetView(e.ActiveSoulSkillID);

                ActiveSoulSkillDict.Add(e.ActiveSoulSkillID, slotView);
            }
            else if (e.IsActive == false)
            {
                if (ActiveSoulSkillDict.ContainsKey(e.ActiveSoulSkillID) &&
                    ActiveSoulSkillDict[e.ActiveSoulSkillID].gameObject.activeSelf == true)
                {
                    SoulSkillObjectPool.Release(ActiveSoulSkillDict[e.ActiveSoulSkillID].gameObject);
                    ActiveSoulSkillDict.Remove(e.ActiveSoulSkillID);
                }
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    private GameObject CreateItem()
    {
        // Slots are parented under this object with local placement kept and start hidden; OnGet
        // shows them when taken from the pool.
        GameObject rewardObj = Instantiate(SoulSkillPrefab, transform, false);
        rewardObj.SetActive(false);

        return rewardObj;
    }

    private void OnGet(GameObject gameObject)
    {
        gameObject.SetActive(true);
    }

    private void OnRelease(GameObject gameObject)
    {
        gameObject.SetActive(false);
    }

    private void OnDestroyItem(GameObject gameObject)
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Clear destroys, through OnDestroyItem, the objects sitting in the pool; slots currently
        // handed out are not in the pool and are untouched by it.
        SoulSkillObjectPool.Clear();
    }
}
