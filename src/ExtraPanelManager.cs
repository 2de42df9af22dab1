/*
 * Keeps one scene-wide manager that, on Start, spawns shared tooltips and panels under
 * CanvasTransform, and creates two skill pick views on demand. Awake registers the static Instance
 * and makes later copies destroy themselves. OnDestroy clears Instance only for the registered
 * copy. Showing either pick view hides the support gem view and the other pick view.
 */
using UnityEngine;

public class ExtraPanelManager : MonoBehaviour
{
	public GameObject SkillPickViewPrefab;
	public GameObject SoulSkillPickViewPrefab;
	public GameObject SupportPickView;
	public GameObject ItemToolTip;
	public GameObject SkillToolTip;
	public GameObject SupportTooltip;
	public GameObject BuffTooltip;
	public GameObject DragDisplay;
	public Transform CanvasTransform;
	public GameObject SlotFunctionView;
	public GameObject TalentTooltip;
	public GameObject HelperTooltip;
	public GameObject PetDetailView;
	public GameObject ItemConfigToolTip;
	public GameObject SpecTreeViewsManager;
	public GameObject TrinketView;
	public GameObject SideDisplay;
	public GameObject CloakView;
	[HideInInspector]
	public SkillPickView ActiveSkillPickView;
	[HideInInspector]
	public SkillPickView ActiveSoulSkillPickView;
	public static ExtraPanelManager Instance { get; private set; }

	private void Awake()
	{
		// A second manager destroys its own GameObject, so the first one registered stays as
		// Instance.
		if (Instance != null)
		{
			Object.Destroy(base.gameObject);
		}
		else
		{
			Instance = this;
		}
	}

	public void OnDestroy()
	{
		// Stops a destroyed duplicate from clearing the live instance.
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public void Start()
	{
		Object.Instantiate(SupportPickView, CanvasTransform);
		// Each tooltip gets the Canvas component read from CanvasTransform, so that transform is
		// expected to carry a Canvas.
		Object.Instantiate(ItemToolTip, CanvasTransform).GetComponent<ItemTooltip>().SetCanvas(CanvasTransform.GetComponent<Canvas>());
		Object.Instantiate(SkillToolTip, CanvasTransform).GetComponent<SkillTooltip>().SetCanvas(CanvasTransform.GetComponent<Canvas>());
		Object.Instantiate(SupportTooltip, CanvasTransform).GetComponent<SupportGemTooltip>().SetCanvas(CanvasTransform.GetComponent<Canvas>());
		Object.Instantiate(DragDisplay, CanvasTransform);
		Object.Instantiate(SideDisplay, CanvasTransform);
		Object.Instantiate(SlotFunctionView, CanvasTransform);
		Object.Instantiate(TalentTooltip, CanvasTransform).GetComponent<TalentTooltip>().SetCanvas(CanvasTransform.GetComponent<Canvas>());
		Object.Instantiate(HelperTooltip, CanvasTransform).GetComponent<HelperTooltip>().SetCanvas(CanvasTransform.GetComponent<Canvas>());
		Object.Instantiate(PetDetailView, CanvasTransform);
		Object.Instantiate(ItemConfigToolTip, CanvasTransform).GetComponent<ItemConfigToolTip>().SetCanvas(CanvasTransform.GetComponent<Canvas>());
		Object.Instantiate(SpecTreeViewsManager, CanvasTransform);
		Object.Instantiate(BuffTooltip, CanvasTransform).GetComponent<BuffTooltip>().SetCanvas(CanvasTransform.GetComponent<Canvas>());
		// Only TrinketView and CloakView are null-checked and optional; the other prefabs are
		// instantiated without a check.
		if (TrinketView != null)
		{
			Object.Instantiate(TrinketView, CanvasTransform);
		}
		if (CloakView != null)
		{
			Object.Instantiate(CloakView, CanvasTransform);
		}
	}

	public void ShowSkillPickView()
	{
		// Relies on SupportGemView.Instance being set when this is called.
		SupportGemView.Instance.gameObject.SetActive(false);
		if (ActiveSkillPickView == null)
		{
			// The first call instantiates the prefab; later calls reactivate the same instance
			// through ShowPickView instead of creating another.
			ActiveSkillPickView = Object.Instantiate(SkillPickViewPrefab, CanvasTransform).GetComponent<SkillPickView>();
			HideSkillPickView(ActiveSoulSkillPickView);
		}
		else
		{
			ActiveSkillPickView.ShowPickView();
			HideSkillPickView(ActiveSoulSkillPickView);
		}
	}

	public void ShowSoulSkillPickView()
	{
		SupportGemView.Instance.gameObject.SetActive(false);
		if (ActiveSoulSkillPickView == null)
		{
			ActiveSoulSkillPickView = Object.Instantiate(SoulSkillPickViewPrefab, CanvasTransform).GetComponent<SkillPickView>();
			HideSkillPickView(ActiveSkillPickView);
		}
		else
		{
			ActiveSoulSkillPickView.ShowPickView();
			HideSkillPickView(ActiveSkillPickView);
		}
	}

	/// <summary>
	/// Null-safe, so either show method can run before the other view has ever been created.
	/// </summary>
	private void HideSkillPickView(SkillPickView skillPickView)
	{
		if (skillPickView != null)
		{
			skillPickView.gameObject.SetActive(false);
		}
	}

	public void HideAllSkillPickViews()
	{
		// Only deactivates the views; the instances are kept for reuse.
		HideSkillPickView(ActiveSkillPickView);
		HideSkillPickView(ActiveSoulSkillPickView);
	}
}
