/*
 * Switches a tabbed panel between pages, pairing tabs with pages by index, and hides the panel on
 * Close or when this component is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventorySalePanel : MonoBehaviour
{
	public GameObject Panel;

	public GameObject[] Pages;

	public Button[] Tabs;

	public Button CloseButton;

	private void Awake()
	{
		for (int i = 0; i < Tabs.Length; i++)
		{
			// A per-iteration copy, so each closure opens its own page and not the final value of
			// i.
			int page = i;
			Tabs[i].onClick.AddListener(delegate
			{
				ShowPage(page);
			});
		}
		CloseButton.onClick.AddListener(Close);
	}

	public void Open()
	{
		Panel.SetActive(value: true);
		ShowPage(0);
	}

	public void Close()
	{
		Panel.SetActive(value: false);
	}

	private void OnDisable()
	{
		Close();
	}

	public void ShowPage(int page)
	{
		if (page < 0 || page >= Pages.Length)
		{
			return;
		}
		for (int i = 0; i < Pages.Length; i++)
		{
			Pages[i].SetActive(i == page);
			// Tabs needs at least as many entries as Pages. The tab of the page being shown is
			// disabled.
			Tabs[i].interactable = i != page;
		}
	}
}
