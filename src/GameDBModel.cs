/*
 * Loads the nine database assets through Addressables when the model initializes and keeps them as
 * public fields for other code to read. The loads start together, and LoadDBTask completes once
 * all have finished, so the fields stay null until then. Every handle is stored so OnDeinit can
 * release the assets.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using QFramework;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class GameDBModel : AbstractModel
{
    public BuffDatabaseSO BuffDB;
    public SkillConfigDatabaseSO SkillDB;
    public ItemDatabaseSO ItemDB;
    public TalentNodeDatabaseSO TalentDB;
    public SupportGemDatabaseSO SupportGemDB;
    public UnitDatabaseSO UnitDB;
    public WaveDatabaseSO WaveDB;
    public PlayerSpecDatabaseSO playerSpecDB;
    public StatsModifierDatabaseSO StatsModifierDB;

    /// <summary>
    /// Filled only by PreLoadDB and read only by OnDeinit within this class.
    /// </summary>
    public List<AsyncOperationHandle> AddressablesHandleList = new();

    public Task LoadDBTask { get; private set; }

    protected override void OnInit()
    {
        // OnInit does not wait; callers that read the databases need to await LoadDBTask first.
        LoadDBTask = PreLoadDB();
    }

    private async Task PreLoadDB()
    {
        var buffHandle = Addressables.LoadAssetAsync<BuffDatabaseSO>("BuffDB");
        var skillHandle = Addressables.LoadAssetAsync<SkillConfigDatabaseSO>("SkillDB");
        var itemHandle = Addressables.LoadAssetAsync<ItemDatabaseSO>("ItemDB");
        var talentHandle = Addressables.LoadAssetAsync<TalentNodeDatabaseSO>("TalentDB");
        var supportGemHandle = Addressables.LoadAssetAsync<SupportGemDatabaseSO>("SupportGemDB");
        var unitHandle = Addressables.LoadAssetAsync<UnitDatabaseSO>("UnitDB");
        var waveHandle = Addressables.LoadAssetAsync<WaveDatabaseSO>("WaveDB");
        var playerSpecHandle = Addressables.LoadAssetAsync<PlayerSpecDatabaseSO>("PlayerSpecDB");
        var statsModifierHandle = Addressables.LoadAssetAsync<StatsModifierDatabaseSO>("StatsModifierDB");

        // Handles are recorded before the await, so the list holds all nine even if the wait later
        // throws.
        AddressablesHandleList.Add(buffHandle);
        AddressablesHandleList.Add(skillHandle);
        AddressablesHandleList.Add(itemHandle);
        AddressablesHandleList.Add(talentHandle);
        AddressablesHandleList.Add(supportGemHandle);
        AddressablesHandleList.Add(unitHandle);
        AddressablesHandleList.Add(waveHandle);
        AddressablesHandleList.Add(playerSpecHandle);
        AddressablesHandleList.Add(statsModifierHandle);

        // If any load fails, the awaited task throws here and none of the fields below are
        // assigned.
        await Task.WhenAll(
            buffHandle.Task, skillHandle.Task, itemHandle.Task,
            talentHandle.Task, supportGemHandle.Task, unitHandle.Task,
            waveHandle.Task, playerSpecHandle.Task, statsModifierHandle.Task
        );

        BuffDB = buffHandle.Result;
        SkillDB = skillHandle.Result;
        ItemDB = itemHandle.Result;
        TalentDB = talentHandle.Result;
        SupportGemDB = supportGemHandle.Result;
        UnitDB = unitHandle.Result;
        WaveDB = waveHandle.Result;
        playerSpecDB = playerSpecHandle.Result;
        StatsModifierDB = statsModifierHandle.Result;
    }

    protected override void OnDeinit()
    {
        // Releases each handle in the order it was added; the database fields are not cleared
        // afterward.
        foreach (var handles in AddressablesHandleList)
        {
            Addressables.Release(handles);
        }
    }
}
