/*
 * Runs paged tutorials in the shared modal window. InitTutorial pauses the game and shows the
 * first step. The modal's buttons call ChangeStep to move through the chosen type's localized step
 * keys, and the final button calls CloseTutorial, which closes the modal and resumes the game.
 * When GuidanceView replaces the legacy flow and an instance exists, the request goes there
 * instead and this state is left untouched.
 */
using QFramework;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;


public class TutorialView : MonoBehaviour, IController {
    TutorialType _TutorialType;
    public Sprite[] BattleTutorialImages;
    public Sprite[] SkillTutorialImages;
    public Sprite[] PetTutorialImages;
    bool _TutIsOn;
    /// <summary>
    /// Maps each tutorial type to its ordered localization keys. A step's index also selects its
    /// sprite, and a type missing from this map shows nothing.
    /// </summary>
    readonly Dictionary<TutorialType, List<string>> _TutorialSteps = new() {
        {
            TutorialType.BattleTutorial,
            new List<string> { "BaseClick_Tutorial","Skills_Tutorial","Potion_Tutorial",}
        },
        {
            TutorialType.SkillTutorial,
            new List<string> {"EquipStone_Tutorial","EquipSkill_Tutorial", "SupportStone1_Tutorial", "SupportStone2_Tutorial", "SoulStone1_Tutorial", "SoulStone2_Tutorial", "SoulStone3_Tutorial"}
        },
        {
            TutorialType.PetTutorial,
            new List<string> {"EquipPet_Tutorial","BattlePosition_Tutorial" }
        },
        {
            TutorialType.StoryTutorial,
            new List<string> { "Story_Tutorial" }
        },
        {
            TutorialType.AdventureTutorial,
            new List<string> { "Adventure_Tutorial" }
        },
        {
            TutorialType.SecretRealmTutorial,
            new List<string> { "SecretRealm_Tutorial" }
        },
        {
            TutorialType.MassacreTutorial,
            new List<string> { "Massacre_Tutorial" }
        },
        {
            TutorialType.BossFightTutorial,
            new List<string> { "BossChanllenge_Tutorial" }
        },
        {
            TutorialType.AbyssTutorial,
            new List<string> { "Abyss_Tutorial" }
        },
        {
            TutorialType.SkillStoneTutorial,
            new List<string> { "EquipStone_Tutorial", "EquipSkill_Tutorial" }
        },
        {
            TutorialType.SupportGemTutorial,
            new List<string> { "SupportStone1_Tutorial", "SupportStone2_Tutorial" }
        },
        {
            TutorialType.SoulSkillTutorial,
            new List<string> { "SoulStone1_Tutorial", "SoulStone2_Tutorial", "SoulStone3_Tutorial" }
        },
        {
            TutorialType.PetFusionTutorial,
            new List<string> {"PetFusion_Tutorial" }
        },
        
        {
            TutorialType.DemonAbyssTutorial,
            new List<string> {"DemonAbyss_Tutorial" }
        },
    };
    /// <summary>
    /// Zero-based index into the current type's step list.
    /// </summary>
    int _currentStep;

    public void InitTutorial(TutorialType tutorialType) {
        // This early return leaves the pause state, _TutIsOn and the current step unchanged.
        if (GuidanceView.ReplacesLegacy && GuidanceView.Instance != null) {
            GuidanceView.Instance.OpenHelp(GuidanceRules.FromLegacy(tutorialType));
            return;
        }
        // The step is reset before ShowTutorial so a reopened tutorial starts at its first page.
        _currentStep = 0;
        _TutorialType = tutorialType;
        ShowTutorial();
        SystemManager.instance.PauseGame();
        // CloseTutorial resumes the game only while this flag is set, which pairs each pause with
        // one resume.
        _TutIsOn = true;
    }

    public void ShowTutorial() {
        // Unmapped types or out-of-range steps show nothing and leave the modal as it was.
        if (_TutorialSteps.TryGetValue(_TutorialType, out List<string> steps) && _currentStep < steps.Count) {
            Sprite[] images = null;
            // Types without a case here keep images null and show no picture.
            switch (_TutorialType) {
                case TutorialType.BattleTutorial:
                    images = BattleTutorialImages;
                    break;
                case TutorialType.SkillTutorial:
                    images = SkillTutorialImages;
                    break;
                case TutorialType.PetTutorial:
                    images = PetTutorialImages;
                    break;
                case TutorialType.SkillStoneTutorial:
                    images = new Sprite[2];
                    // The three slices follow the skill list's order: stone and skill at 0–1,
                    // support at 2–3 and soul at 4–6. SoulSkillTutorial therefore needs at least
                    // seven sprites in SkillTutorialImages.
                    Array.Copy(SkillTutorialImages, 0, images, 0, 2);
                    break;
                case TutorialType.SupportGemTutorial:
                    images = new Sprite[2];
                    Array.Copy(SkillTutorialImages, 2, images, 0, 2);
                    break;
                case TutorialType.SoulSkillTutorial:
                    images = new Sprite[3];
                    Array.Copy(SkillTutorialImages, 4, images, 0, 3);
                    break;
            }

            string text = new LocalizedString("GameInfoTable", steps[_currentStep]).GetLocalizedString();
            // The last step's forward button reads Complete. With three steps, indices 0 and 1
            // show Next and index 2 shows Complete.
            string nextButtonText = _currentStep < steps.Count - 1 ? new LocalizedString("GameInfoTable", "Next").GetLocalizedString() : new LocalizedString("GameInfoTable", "Complete").GetLocalizedString();
            // The first step gets an empty label, which goes with a null previous callback.
            string prevButtonText = _currentStep > 0 ? new LocalizedString("GameInfoTable", "Previous").GetLocalizedString() : "";

            // A non-null array must hold a sprite for every step index of its type, or the
            // indexing throws.
            Sprite image = images != null ? images[_currentStep] : null;

            // Previous is wired only after the first step. The forward action advances the step,
            // or on the last step closes the tutorial.
            SystemManager.instance.ModalWindow.ShowWindow(
                new LocalizedString("GameInfoTable", "Tutorial").GetLocalizedString(),
                text, image, prevButtonText, nextButtonText, "",
                _currentStep > 0 ? () => ChangeStep(-1) : null,
                _currentStep < steps.Count - 1 ? () => ChangeStep(1) : (Action)(() => CloseTutorial()),
                null);
        }
    }

    public void CloseTutorial() {
        // Calls made while no tutorial is open are ignored, so the game resumes at most once per
        // InitTutorial.
        if (_TutIsOn) {
            _TutIsOn = false;
            SystemManager.instance.ModalWindow.ClosePanel();
            SystemManager.instance.ResumeGame();
        }
    }

    /// <summary>
    /// There is no bounds check here because the buttons offer only moves that stay inside the step
    /// list.
    /// </summary>
    private void ChangeStep(int direction) {
        _currentStep += direction;
        ShowTutorial();
    }

    /// <summary>
    /// Provides the architecture that QFramework extension calls on this controller resolve
    /// against.
    /// </summary>
    public IArchitecture GetArchitecture() {
        return GameCore.Interface;
    }
}
