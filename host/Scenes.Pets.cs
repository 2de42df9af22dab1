// The start's scenes: talents, career trees, the star map, pets, fusion and expedition (shared/scenes/talents-pets.md).
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    static void PetsMain(MainSceneManager hub)
    {
        // The talent panel: the common tree with its search, presets and share codes, and the
        // career picker (SpecInfo) that its spec buttons open.
        var talent = core.TalentPanel.transform;
        // The picker is built before the tree so the tree's SwitchSpec, LevelOneSpec and
        // LevelTwoSpec lambdas below have a picker to close over.
        var spec = Add<SpecInfo>("SpecInfo", talent, false);
        // One icon per spec of the hero's career, each clicked to show that spec.
        spec.SpecIcons = Many<Image>(7, "SpecIcon", spec);
        for (int i = 0; i < 7; i++)
        {
            // A copy made on each pass: the lambda would otherwise capture the shared loop
            // variable, and every icon would call SelectSpecInfo(7), its value once the loop ends.
            int index = i;
            UnityEventTools.AddPersistentListener(spec.SpecIcons[i].gameObject.AddComponent<Button>().onClick, () => spec.SelectSpecInfo(index));
        }
        spec.SpecInfoSelect = Placeholders.Array<GameObject>(7, "Selected", spec);
        spec.SelectableIcons = Placeholders.Array<GameObject>(7, "Selectable", spec);
        spec.SpecInfoName = Add<TextMeshProUGUI>("SpecName", spec);
        spec.SpecInfoDesc = Add<TextMeshProUGUI>("SpecDesc", spec);
        // The same view call the tree's LevelOneSpec button makes below, but with true instead of
        // false.
        spec.PreviewTalentsButton = BoundButton("PreviewTalents", spec, () => spec.ShowLevelOneSpecTalentView(true));
        spec.ConfirmSwitchButton = BoundButton("ConfirmSwitch", spec, spec.OnConfirmSwitchPlayerSpec);

        // The common tree gets 21 node views whose TalentIDs run from 0 to 20. Its return value is
        // kept because the lines below add the spec, filter, preset and share parts to it.
        var tree = PetsTree("TalentTree", talent, TalentTreeType.common, 0, 21);
        tree.SpecImage = Add<Image>("SpecImage", tree);
        tree.SwitchSpecButton = BoundButton("SwitchSpec", tree, () => spec.gameObject.SetActive(true));
        tree.SwitchSpecIntro = Obj("SwitchSpecIntro", tree, false);
        tree.LevelOneSpecTalentTreeButton = BoundButton("LevelOneSpec", tree, () => spec.ShowLevelOneSpecTalentView(false));
        tree.LevelTwoSpecTalentTreeButton = BoundButton("LevelTwoSpec", tree, () => spec.ShowLevelTwoSpecTalentView(false));
        // The attribute node asks which attribute it gives.
        var attribute = tree.TalentNodeViews[18];
        var pick = Add<AttributePick>("AttributePick", attribute, false);
        // The pick holds a link back to its node, and the node holds the pick's GameObject, so
        // each side can reach the other.
        pick.Parent = attribute;
        attribute.AttributePickObj = pick.gameObject;
        // The foreach variable is new on each pass, so each of the three buttons, named by its
        // value (e.g. Strength), passes its own attribute as an int.
        foreach (AttributeType type in new[] { AttributeType.Strength, AttributeType.Dexterity, AttributeType.Intelligence })
            BoundButton(type.ToString(), pick, () => pick.PickAttribute((int)type));

        // One assignment sets both the local and the tree's TalentFilterView field.
        var filter = tree.TalentFilterView = Add<TalentFilterView>("TalentFilterView", tree);
        filter.TalentInput = Add<TMP_InputField>("TalentInput", filter);
        filter.talentDropdown = Add<TMP_Dropdown>("TalentDropdown", filter);
        // Search runs the tree's FilterAllTalents, not a method of the filter view that holds the
        // input and the dropdown.
        BoundButton("Search", filter, tree.FilterAllTalents);

        var presets = Add<PresetTalentView>("PresetTalentView", tree);
        tree.PresetTalentTreeView = presets.gameObject;
        presets.PresetTalentDropDown = Add<TMP_Dropdown>("PresetDropdown", presets);
        // onValueChanged carries the chosen option's index, so LoadPresetTree receives an int each
        // time the selection changes.
        UnityEventTools.AddPersistentListener(presets.PresetTalentDropDown.onValueChanged, presets.LoadPresetTree);
        presets.RenamePanel = Obj("RenamePanel", presets, false);
        // Each input is a child of its own panel.
        presets.RenameInput = Add<TMP_InputField>("RenameInput", presets.RenamePanel.transform);
        presets.NamePresetTreePanel = Obj("NamePanel", presets, false);
        presets.NameTalentInput = Add<TMP_InputField>("NameInput", presets.NamePresetTreePanel.transform);
        // Both panels get a button named Confirm. The parent transforms keep them apart, and each
        // one calls a different preset method.
        BoundButton("Confirm", presets.RenamePanel.transform, presets.ConfirmRename);
        BoundButton("Cancel", presets.RenamePanel.transform, presets.CancelRename);
        BoundButton("Confirm", presets.NamePresetTreePanel.transform, presets.CreatePresetTree);
        BoundButton("Rename", presets, presets.ClickRename);
        // Create goes through TryCreatePresetTree, while the name panel's Confirm above calls
        // CreatePresetTree. Create and Delete are stored as GameObjects, not as Buttons.
        presets.CreateBtn = BoundButton("Create", presets, presets.TryCreatePresetTree).gameObject;
        presets.DeleteBtn = BoundButton("Delete", presets, presets.DeletePresetTree).gameObject;

        var share = Add<TalentShareView>("TalentShareView", tree);
        tree.TalentShareView = share.gameObject;
        share.ExportTreePanel = Obj("ExportPanel", share, false);
        // The one input field fills both ExportTreeText and ExportTreeInput.
        share.ExportTreeText = share.ExportTreeInput = Add<TMP_InputField>("ExportCode", share.ExportTreePanel.transform);
        share.CopyButtonLabel = Add<TextMeshProUGUI>("CopyLabel", share.ExportTreePanel.transform);
        share.ImportTreePanel = Obj("ImportPanel", share, false);
        share.ImportTreeInput = Add<TMP_InputField>("Code", share.ImportTreePanel.transform);
        BoundButton("Copy", share.ExportTreePanel.transform, share.OnCopyExportCode);
        BoundButton("Export", share, share.OnExportTreeClicked);
        BoundButton("ImportCode", share.ImportTreePanel.transform, share.OnImportTreeClicked);
        // Import only shows the import panel. The code typed there is acted on by the ImportCode
        // button inside that panel.
        BoundButton("Import", share, () => share.ImportTreePanel.SetActive(true));

        // The star map, opened by StarMapBtn once the guild unlocks it.
        PetsTree("StarMapTree", starMapPanel, TalentTreeType.StarMap, 2004, 3);

        // The pet panel: the battle team's three slots (one open per ExtraPet point) and the nine
        // places on the field.
        var team = Add<PetOnBattleView>("PetOnBattleView", core.PetPanel.transform);
        // Nine deploy places, each given a display image and a border image as children.
        team.DeployPositionViews = Many<DeployPositionView>(9, "Deploy", team);
        foreach (var place in team.DeployPositionViews)
        {
            place.DeployDisplayImage = Add<Image>("DeployDisplayImage", place);
            place.DeployBorderImage = Add<Image>("DeployBorderImage", place);
        }
        // The three battle slots are created as BattlePetInventorySlotView and returned through
        // PetsSlots' base-typed array.
        team.PetEquipSlots = PetsSlots<BattlePetInventorySlotView>(Add<InventoryView>("PetEquipSlots", team), InventoryType.PetBattle, 3, "BattlePet");
        // The explicit type in the foreach casts each element. This holds only because PetsSlots
        // was called with this same type; a T there that is not a BattlePetInventorySlotView would
        // throw InvalidCastException here.
        foreach (BattlePetInventorySlotView slot in team.PetEquipSlots)
        {
            slot.IsActive = true;
            // The name, level and info texts are separate children of each slot.
            slot.BattlePetNameText = Add<TextMeshProUGUI>("Name", slot);
            slot.BattlePetLevelText = Add<TextMeshProUGUI>("Level", slot);
            slot.BattlePetInfoText = Add<TextMeshProUGUI>("Info", slot);
        }

        // The pet expedition: five team slots (two open, more bought), the rewards waiting and
        // what the team may bring back.
        var expedition = Add<PetExpeditionView>("PetExpeditionView", petExpeditionPanel);
        expedition.PetExpeditionInventoryView = Add<InventoryView>("ExpeditionTeam", expedition);
        // The result is dropped because the view's InventorySlotViews field already holds the five
        // slots.
        PetsSlots<InventorySlotView>(expedition.PetExpeditionInventoryView, InventoryType.PetExpedition, 5, "ExpeditionSlot");
        expedition.LockedImage = Add<Image>("LockedImage", expedition, false);
        // The reward entry is built as a prefab, not as a scene object. Its builder adds an Image
        // and an amount text on child objects.
        expedition.ExpeditionRewardObject = Prefab<PetExpeditionRewardView>("ExpeditionReward", reward =>
        {
            reward.RewardItemDisplay = Obj("Icon", reward).AddComponent<Image>();
            reward.RewardAmountText = Obj("Amount", reward).AddComponent<TextMeshProUGUI>();
        });
        expedition.ExpeditionRewardRoot = Obj("Rewards", expedition).transform;
        expedition.ExpeditionPropertyRoot = Obj("Properties", expedition).transform;
        // The property template is a child of the Properties root, and its name text is a child of
        // the template.
        expedition.ExpeditionPropertyTemplate = Add<PetPropertyEntryView>("PropertyTemplate", expedition.ExpeditionPropertyRoot, false);
        expedition.ExpeditionPropertyTemplate.PropertyNameText = Add<TextMeshProUGUI>("Name", expedition.ExpeditionPropertyTemplate);
        expedition.NoExpeditionPropertiesText = Add<TextMeshProUGUI>("NoProperties", expedition);
        expedition.RewardInfoPanel = Obj("RewardInfo", expedition, false);
        expedition.PossibleRewardsText = Add<TextMeshProUGUI>("PossibleRewards", expedition.RewardInfoPanel.transform);
        expedition.RewardLimitText = Add<TextMeshProUGUI>("RewardLimit", expedition.RewardInfoPanel.transform);
        // Start and End are kept in fields. The three buttons after them are only bound and are
        // not stored.
        expedition.StartExpeditionButton = BoundButton("Start", expedition, expedition.StartPetExpedition);
        expedition.EndExpeditionButton = BoundButton("End", expedition, expedition.EndPetExpedition);
        BoundButton("GetRewards", expedition, expedition.GetRewards);
        BoundButton("RewardInfoBtn", expedition, expedition.ToggleRewardInfo);
        BoundButton("UnlockSlot", expedition, expedition.UnlockPetExpeditionSlot);

        // The pet shop's fusion panel: two parents, two material slots with their picker, and
        // the fused egg's slot.
        var shopPanel = hub.PetShop.NPCPanel;
        // The PetShopView must already be on the shop's NPC panel. Otherwise GetComponent returns
        // null, and the assignment to MergeMaterialPickRoot below throws.
        var shop = shopPanel.GetComponent<PetShopView>();
        // All the fusion parts hang under this one FusionPanel object inside the shop panel.
        var fusion = Obj("FusionPanel", shopPanel.transform).transform;
        var mergedEgg = Add<InventoryView>("MergedEggInventoryView", fusion);
        // A single merged-egg slot, so its SlotIdx is 0.
        PetsSlots<MergedEggSlotView>(mergedEgg, InventoryType.MergedEgg, 1, "MergedEgg");
        for (int i = 0; i < 2; i++)
        {
            // Two parent slots, PetMergedSlot0 and PetMergedSlot1, whose MergeSlotIndex matches
            // the number in their name.
            var parent = Add<PetMergedSlotView>("PetMergedSlot" + i, fusion);
            parent.MergeSlotIndex = i;
            parent.PetDispaly = Add<Image>("PetDisplay", parent, false);
        }
        // This one pick root is shared by the shop, both material slots and all nine material
        // buttons, so they all refer to the same picker object.
        var pickRoot = Obj("PickRoot", Obj("Picker", fusion).transform, false);
        shop.MergeMaterialPickRoot = pickRoot;
        for (int i = 0; i < 2; i++)
        {
            // Two material slots, each with an Empty child and a Material child that holds the
            // amount text.
            var material = Add<PetMergeMaterialSlotView>("MaterialSlot" + i, fusion);
            material.SlotIndex = i;
            material.MaterialPickRoot = pickRoot;
            material.EmptyRoot = Obj("Empty", material);
            material.MaterialRoot = Obj("Material", material, false);
            material.MaterialAmountText = Add<TextMeshProUGUI>("Amount", material.MaterialRoot.transform);
        }
        // One button per fusion material (ItemDB 55-63).
        for (int id = 55; id <= 63; id++)
        {
            // The loop bound is inclusive, so 63 - 55 + 1 = 9 buttons are made, named Material55
            // through Material63, and each carries its own id.
            var button = Add<PetMergeMaterialButtonView>("Material" + id, pickRoot.transform);
            button.ItemId = id;
            // The Button is added and stored on the view; no click listener is bound to it in this
            // method.
            button.Button = button.gameObject.AddComponent<Button>();
            button.PickRoot = pickRoot;
            button.AmountText = Add<TextMeshProUGUI>("Amount", button);
        }
        // Merge runs the shop's MergePets.
        BoundButton("Merge", fusion, shop.MergePets);
    }

    // An inventory view of that type with count slots of T, each told its index and view (a
    // slot may draw before the view's Start has told it).
    static InventorySlotView[] PetsSlots<T>(InventoryView view, InventoryType type, int count, string name) where T : InventorySlotView
    {
        // The method sets the view's type, adds a capacity text and count slots of T, then gives
        // each slot its index and its view. The same array is returned, so callers can keep it or
        // read it from the view.
        view.InventoryType = type;
        view.CapacityText = Add<TextMeshProUGUI>("Capacity", view, false);
        view.InventorySlotViews = Many<T>(count, name, view);
        for (int i = 0; i < count; i++)
        {
            var slot = view.InventorySlotViews[i];
            // SlotIdx is 0-based: the five expedition slots get 0 to 4.
            slot.SlotIdx = i;
            slot.Parent = view;
            slot.ItemDisplay = Add<Image>("ItemDisplay", slot);
        }
        return view.InventorySlotViews;
    }

    // A talent tree: a node view per node from the first id (each node's display and border),
    // the line its nodes join (TalentDB puts every connection on line 0), the points it shows and
    // the commit panel with the undo cost.
    static TalentTreeView PetsTree(string name, Component parent, TalentTreeType type, int first, int nodes)
    {
        // The tree and its panel are UI objects: the tree drags within its parent's rect.
        if (!(parent.transform is RectTransform)) parent.gameObject.AddComponent<RectTransform>();
        // The tree goes under the parent's transform, which the check above made a RectTransform.
        var tree = Add<TalentTreeView>(name, parent.gameObject.transform);
        tree.gameObject.AddComponent<RectTransform>();
        tree.currentTalentTreeType = type;
        // The node count passed in fixes both the length of the array and the span of ids.
        tree.TalentNodeViews = Many<TalentNodeView>(nodes, "Node", tree);
        for (int i = 0; i < nodes; i++)
        {
            // Node i carries talent first + i. The star map's three nodes become 2004, 2005 and
            // 2006, and the common tree's become 0 to 20.
            tree.TalentNodeViews[i].TalentID = first + i;
            // The node's own object carries its display image; the border is a child object.
            tree.TalentNodeViews[i].NodeDisplay = tree.TalentNodeViews[i].gameObject.AddComponent<Image>();
            tree.TalentNodeViews[i].Border = Add<Image>("Border", tree.TalentNodeViews[i]);
        }
        // There is only one line view, at index 0 of the array.
        tree.TalentConnectLines = Many<ConnectLineView>(1, "Line", tree);
        tree.TalentConnectLines[0].LineImg = tree.TalentConnectLines[0].gameObject.AddComponent<Image>();
        tree.TalentTreeInfo = Add<TalentTreeInfo>("TalentTreeInfo", tree);
        tree.TalentTreeInfo.TotalTalentPointsText = Add<TextMeshProUGUI>("Total", tree.TalentTreeInfo);
        tree.TalentTreeInfo.TalentPointsLeftText = Add<TextMeshProUGUI>("Left", tree.TalentTreeInfo);
        // The confirm panel holds the gold-needed text and the Confirm and Cancel buttons, which
        // run the tree's OnConfirm and OnCancel.
        tree.ConfirmPanel = Obj("ConfirmPanel", tree, false);
        tree.GoldNeed = Add<TextMeshProUGUI>("GoldNeed", tree.ConfirmPanel.transform);
        BoundButton("Confirm", tree.ConfirmPanel.transform, tree.OnConfirm);
        BoundButton("Cancel", tree.ConfirmPanel.transform, tree.OnCancel);
        // The reset button is kept as a GameObject, not as a Button.
        tree.ResetSpecBtn = BoundButton("ResetSpec", tree, tree.ResetSpec).gameObject;
        // The tree is returned so the caller can add more parts to it; the star map's call
        // discards it.
        return tree;
    }

    /// <summary>
    /// Registers three prefabs on the extra panel manager: the talent tooltip, a bare spec tree
    /// manager, and the pet detail view built by PetsDetail.
    /// </summary>
    static void PetsPrefabs(ExtraPanelManager extra)
    {
        extra.TalentTooltip = Prefab<TalentTooltip>("TalentTooltip", tip =>
        {
            tip.TalentTitle = Obj("TalentTitle", tip).AddComponent<TextMeshProUGUI>();
            tip.TalentDescription = Obj("TalentDescription", tip).AddComponent<TextMeshProUGUI>();
        });
        // This Prefab overload's builder receives the GameObject itself, so the components are
        // added directly to it.
        extra.SpecTreeViewsManager = Prefab("SpecTreeViewManager", root =>
        {
            root.AddComponent<RectTransform>();
            root.AddComponent<SpecTreeViewManager>();
        });
        // PetsDetail is passed as the builder, as a method group.
        extra.PetDetailView = Prefab("PetDetailView", PetsDetail);
    }

    // A pet's detail (PetInformationView): name, level, experience, properties, the radar chart
    // of its growths, its skills, a passive and an active skill branch, the more-info page with its
    // stats, and the training page (its progress, the three fruits, the choices and the results
    // list, laid out by RectTransforms).
    static void PetsDetail(GameObject root)
    {
        // The root is marked as a PetDetail panel before the information view is added beside it.
        root.AddComponent<UIFunctionPanel>().PanelType = UIPanelType.PetDetail;
        var view = root.AddComponent<PetInformationView>();
        // Most of the parts below are children of the root's transform.
        var at = root.transform;
        view.PetDisplayImage = Add<Image>("PetDisplayImage", at);
        view.PetNameText = Add<TextMeshProUGUI>("PetNameText", at);
        view.PetLevelText = Add<TextMeshProUGUI>("PetLevelText", at);
        view.PetExpText = Add<TextMeshProUGUI>("PetExpText", at);
        view.PetExpImage = Add<Image>("PetExpImage", at);
        // Three property entries, each given a name text as a child.
        view.PetPropertyEntries = Many<PetPropertyEntryView>(3, "Prop", at, false);
        foreach (var entry in view.PetPropertyEntries) entry.PropertyNameText = Add<TextMeshProUGUI>("Name", entry);
        view.PetAttributeRadarChart = Add<PetAttributeRadarChart>("RadarChart", at);
        // The LineRenderer goes on the chart's own object, and the six growth texts are its
        // children.
        view.PetAttributeRadarChart.AttributeRenderer = view.PetAttributeRadarChart.gameObject.AddComponent<LineRenderer>();
        view.PetAttributeRadarChart.AttributeGrowthsText = Many<TextMeshProUGUI>(6, "Growth", view.PetAttributeRadarChart);
        // The five pet skill slots take SlotIdx 13 to 17 (13 + i). SkillSlotViewRoots holds the
        // same slots' GameObjects at the same indices.
        view.SkillSlotViews = Many<SkillSlotView>(5, "Skill", at);
        view.SkillSlotViewRoots = new GameObject[5];
        for (int i = 0; i < 5; i++)
        {
            view.SkillSlotViews[i].ViewType = SkillViewType.PetSkill;
            view.SkillSlotViews[i].SlotIdx = 13 + i;
            view.SkillSlotViews[i].SkillIcon = Add<Image>("Icon", view.SkillSlotViews[i]);
            view.SkillSlotViewRoots[i] = view.SkillSlotViews[i].gameObject;
        }
        view.PetSkillBranchViews = Many<PetSkillBranchView>(2, "Branch", at);
        foreach (var branch in view.PetSkillBranchViews)
        {
            branch.SkillDisplayImage = Add<Image>("Image", branch);
            branch.SelectedToggle = Add<Toggle>("Toggle", branch);
        }
        // The order matters: branch 0 is the passive skill and branch 1 is the active one.
        view.PetSkillBranchViews[0].PetSkillType = PetSkillType.PassiveSkill;
        view.PetSkillBranchViews[1].PetSkillType = PetSkillType.ActiveSkill;
        view.PetMoreInfoBtn = Add<SwitchBtn>("MoreInfoBtn", at);
        // Each SwitchBtn gets a child Button whose click calls that same SwitchBtn's Switch.
        view.PetMoreInfoBtn.Button = BoundButton("Button", view.PetMoreInfoBtn, view.PetMoreInfoBtn.Switch);
        view.PetTrainingBtn = Add<SwitchBtn>("TrainingBtn", at);
        view.PetTrainingBtn.Button = BoundButton("Button", view.PetTrainingBtn, view.PetTrainingBtn.Switch);

        // The more-info page's text, image, stats root and skill scroll all sit under this one
        // object.
        view.PetMoreInformationView = Obj("MoreInfo", at, false);
        var more = view.PetMoreInformationView.transform;
        view.PetMoreInfoText = Add<TextMeshProUGUI>("PetMoreInfoText", more);
        view.PetMoreDisplayImage = Add<Image>("PetMoreDisplayImage", more);
        view.PetStatsObjectsRoot = Obj("Stats", more).transform;
        // A stats row prefab with a name text and a value text, built apart from the stats root
        // just above.
        view.PetStatsPrefab = Prefab<StatsEntryView>("PetStats", stats =>
        {
            stats.AttributeNameText = Obj("Name", stats).AddComponent<TextMeshProUGUI>();
            stats.AttributeValueText = Obj("Value", stats).AddComponent<TextMeshProUGUI>();
        });
        view.SkillScrollRect = Add<ScrollRect>("SkillScroll", more);

        // PetsRect gives each training part a RectTransform before its field is set.
        view.PetTrainingPanel = PetsRect(Obj("Training", at, false));
        var training = view.PetTrainingPanel.transform;
        // The cast works only because PetsRect has already turned the object's Transform into a
        // RectTransform; otherwise as would yield null.
        view.PetTrainingBackground = PetsRect(Obj("Background", training)).transform as RectTransform;
        view.PetTrainingBorder = PetsRect(Obj("Border", training)).transform as RectTransform;
        view.PetTrainingLevelText = Add<TextMeshProUGUI>("TrainingLevel", training);
        view.PetTrainingProgressImage = PetsRect(Obj("ProgressFill", training)).AddComponent<Image>();
        view.PetTrainingProgressText = Add<TextMeshProUGUI>("Progress", training);
        view.PetTrainingPointText = Add<TextMeshProUGUI>("Points", training);
        view.PetTrainingProgressButton = PetsRect(Obj("ProgressButton", training)).AddComponent<Button>();
        view.PetTrainingMaterialPanel = Obj("Materials", training, false);
        // Three fruit buttons, each with an Amount text stored at the same index in
        // PetTrainingMaterialTexts.
        view.PetTrainingMaterialButtons = Many<Button>(3, "Fruit", view.PetTrainingMaterialPanel.transform);
        view.PetTrainingMaterialTexts = new TextMeshProUGUI[3];
        for (int i = 0; i < 3; i++) view.PetTrainingMaterialTexts[i] = Add<TextMeshProUGUI>("Amount", view.PetTrainingMaterialButtons[i]);
        view.NewStatsButton = PetsRect(Obj("NewStatsButton", training)).AddComponent<Button>();
        view.PetTrainingChoicePanel = Obj("Choices", training, false);
        // Two choice buttons, with their texts paired to them by index in the same way.
        view.PetTrainingChoiceButtons = Many<Button>(2, "Choice", view.PetTrainingChoicePanel.transform);
        view.PetTrainingChoiceTexts = new TextMeshProUGUI[2];
        for (int i = 0; i < 2; i++) view.PetTrainingChoiceTexts[i] = Add<TextMeshProUGUI>("Text", view.PetTrainingChoiceButtons[i]);
        // The results object stacks its children with a VerticalLayoutGroup. The template sits
        // inside it and holds a Text child.
        var results = PetsRect(Obj("Results", training));
        results.AddComponent<VerticalLayoutGroup>();
        view.PetTrainingResultContent = results.transform;
        view.PetTrainingResultTemplate = PetsRect(Obj("ResultTemplate", results.transform, false));
        Add<TextMeshProUGUI>("Text", view.PetTrainingResultTemplate.transform);
        // This call comes last, after every field of the view above has been set.
        Placeholders.Fill(view);
    }

    // The object, its Transform made a RectTransform (for the views that lay themselves out).
    static GameObject PetsRect(GameObject go)
    {
        // On an object that has a plain Transform, Unity replaces it with the RectTransform. The
        // same object is returned so calls can be chained.
        go.AddComponent<RectTransform>();
        return go;
    }
}
