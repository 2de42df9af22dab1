/*
 * Defines a pet as an item with stats, skills, passive buffs and training data, along with two
 * small value types: a merge material choice and per-hour expedition reward rates. Fields marked
 * OptionalField are left at their defaults when older serialized data lacks them.
 */
#nullable enable
using System.Collections.Generic;

[System.Serializable]
public struct PetMergeMaterialSelection
{
    public PetMergeMaterialType Type;
    public PetMergeMaterialTier Tier;
    public int ItemId;

    public PetMergeMaterialSelection(PetMergeMaterialType type, PetMergeMaterialTier tier)
    {
        Type = type;
        Tier = tier;
        // Without an explicit id the selection uses -1, while a default-constructed struct has 0.
        ItemId = -1;
    }

    public PetMergeMaterialSelection(PetMergeMaterialType type, PetMergeMaterialTier tier, int itemId)
    {
        Type = type;
        Tier = tier;
        ItemId = itemId;
    }
}

[System.Serializable]
public class Pet : Item
{
    public Level Level;

    public UnitStats PetStats;

    public int PassiveBuffID;        // 고유 그룹의 기본 비아이템 특성
    [System.Runtime.Serialization.OptionalField]
    public bool HasAdditionalPassiveBuff;
    [System.Runtime.Serialization.OptionalField]
    public int AdditionalPassiveBuffID;
    public int[] PetStatsGrowthLevels;
    public SkillInstance[] BaseAttackSkills;
    public SkillInstance[] CastSkills;

    public int UnitId;

    public PetProperty[] PetProperties;

    [System.Runtime.Serialization.OptionalField]
    public PetTrainingProgress TrainingProgress;

    [System.Runtime.Serialization.OptionalField]
    public PetTrainingChoice[]? PendingTrainingChoices;

    [System.Runtime.Serialization.OptionalField]
    public List<PetTrainingChoice>? AppliedTrainingChoices;

    public Pet(PetConfigSO petConfig, UnitConfigSO unitConfig)
    {
        ItemID = petConfig.ItemID;
        ItemName = petConfig.ItemName;
        UnitId = petConfig.UnitId;
        Price = 1;
        PetStats = new UnitStats(unitConfig.Stats);

        // Fixed lengths: more base attack ids than 2 or more cast ids than 3 in the config throws,
        // and fewer leaves null entries.
        BaseAttackSkills = new SkillInstance[2];
        for (var i = 0; i < unitConfig.BaseAttackIds.Length; i++)
        {
            BaseAttackSkills[i] = new SkillInstance(unitConfig.BaseAttackIds[i], 1, SkillType.NormalAttack, false);
            // Base attacks use support gem inventory indices 13 and 14, and cast skills use 15 to
            // 17, one per skill position.
            BaseAttackSkills[i].SetSupportGemInventoryIdx(i + 13);
        }

        CastSkills = new SkillInstance[3];
        for (var i = 0; i < unitConfig.CastSkillIds.Length; i++)
        {
            CastSkills[i] = new SkillInstance(unitConfig.CastSkillIds[i], 1, SkillType.ActiveSkill, false);
            CastSkills[i].SetSupportGemInventoryIdx(i + 15);
        }

        // Six growth levels, all starting at 0.
        PetStatsGrowthLevels = new int[6];
        // -1 marks no additional buff. PassiveBuffID is not set here, so a new pet holds 0 until
        // it is assigned.
        AdditionalPassiveBuffID = -1;
        TrainingProgress = default;
        PendingTrainingChoices = System.Array.Empty<PetTrainingChoice>();
        AppliedTrainingChoices = new List<PetTrainingChoice>();
    }

    /// <summary>
    /// Yields at most two ids, and -1 means none. For example, base 5 with additional 5 yields only
    /// 5, and the additional id counts only when its flag is set.
    /// </summary>
    public IEnumerable<int> GetPassiveBuffIds()
    {
        if (PassiveBuffID != -1)
            yield return PassiveBuffID;
        if (HasAdditionalPassiveBuff && AdditionalPassiveBuffID != -1 && AdditionalPassiveBuffID != PassiveBuffID)
            yield return AdditionalPassiveBuffID;
    }

    public bool HasPassiveBuff(int buffId)
    {
        // Unlike GetPassiveBuffIds, this does not treat -1 as none: a pet whose PassiveBuffID is
        // -1 matches a query for -1.
        return PassiveBuffID == buffId || (HasAdditionalPassiveBuff && AdditionalPassiveBuffID == buffId);
    }
}

[System.Serializable]
public struct PetExpeditionRewardPreview
{
    public int GoldPerHour;
    public int ExperienceBookPerHour;
    /// <summary>
    /// A float, so the hourly rate can be fractional, unlike gold and experience books.
    /// </summary>
    public float MergeMaterialsPerHour;

    public PetExpeditionRewardPreview(int goldPerHour, int experienceBookPerHour, float mergeMaterialsPerHour)
    {
        GoldPerHour = goldPerHour;
        ExperienceBookPerHour = experienceBookPerHour;
        MergeMaterialsPerHour = mergeMaterialsPerHour;
    }
}
