/*
 * Builds a menu of MenuTextMenuItem objects from serialized data, laid out in a grid, and tracks
 * one selected item that moves with directional input, mouse hover and scrolling. m_itemsAll holds
 * every created item in data order, and m_items holds the navigable subset; m_selectedItem indexes
 * m_items. Start runs Initialise, which creates items from m_itemsData and then fires the
 * registered callbacks, and it creates scroll arrows when m_maxItems is above zero. Each Update
 * handles mouse, accept and navigation input, adjusts m_scrollOffset, and then repositions items
 * and the indicator.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class MenuTextMenuItemData
{
	public bool m_enabled = false;
	public MenuTextMenuItem m_prefabMenuItem = null;
	public string m_text = string.Empty;
	public bool m_visible = true;
	public string m_message = string.Empty;
	public bool m_pc = true;
	public bool m_ouya = true;
}

public class MenuTextMenu : MonoBehaviour
{
	[SerializeField] GameObject m_owner = null;
	[SerializeField] float m_itemSpacing = 10.0f;
	
	[SerializeField] MenuTextMenuItem m_prefabMenuItemDefault = null;
	/// <summary>
	/// At zero or less there is no scrolling. Above zero, only rows m_scrollOffset through
	/// m_scrollOffset + m_maxItems are shown, so 4 shows five rows.
	/// </summary>
	[SerializeField] int m_maxItems = 0;
	
	/// <summary>
	/// Item i sits at row i / m_columns and column i % m_columns, so with 3 columns item 7 is at
	/// row 2, column 1. Every row and column helper divides by this value.
	/// </summary>
	[SerializeField] int m_columns = 1;
	[SerializeField] float m_columnSpacing = 10.0f;

	[SerializeField] GameObject m_prefabArrow = null;
	[SerializeField] GameObject m_prefabIndicator = null;
	[SerializeField] public List<MenuTextMenuItemData> m_itemsData = new List<MenuTextMenuItemData>();

	[SerializeField] bool m_hideDisabledItems = false;
	
	bool m_initialised = false;
	bool m_active = true;
	/// <summary>
	/// Navigable items in data order: visible ones, and also enabled ones when m_hideDisabledItems
	/// is set. Selection and navigation indices refer to this list.
	/// </summary>
	List<MenuTextMenuItem> m_items = new List<MenuTextMenuItem>();
	/// <summary>
	/// Every created item, including hidden ones. SetItemString, SetItemEnabled, SetItemVisible and
	/// RemoveItem index this list.
	/// </summary>
	List<MenuTextMenuItem> m_itemsAll = new List<MenuTextMenuItem>();
	/// <summary>
	/// -1 means nothing is selected.
	/// </summary>
	int m_selectedItem = -1;
	int m_playerId = -1;
	/// <summary>
	/// Index of the first visible row.
	/// </summary>
	int m_scrollOffset = 0;
	GameObject m_arrowUp;
	GameObject m_arrowDown;
	GameObject m_indicator;
	List<Action> m_actionsOnInitialise = new List<Action>();
	/// <summary>
	/// Minimum number of seconds between scroll steps while the mouse hovers over the menu.
	/// </summary>
	static readonly float SCROLL_DELAY = 0.2f;
	float m_timeSinceScroll = 0.0f;

	#region External Calls
	public void SetOwner(GameObject owner)
	{
		m_owner = owner;
	}

	/// <summary>
	/// Callbacks are invoked only here, so one registered after Initialise has run never fires.
	/// </summary>
	void Initialise(GameObject owner)
	{
		m_initialised = true;
		m_owner = owner;
		foreach (MenuTextMenuItemData itemData in m_itemsData)
		{
			AddItem(itemData);
		}
		foreach(Action callback in m_actionsOnInitialise)
		{
			callback();
		}
	}

	public Color GetDefaultColor()
	{
		return m_prefabMenuItemDefault.GetColor();
	}

	public Color GetDefaultColorSelected()
	{
		return m_prefabMenuItemDefault.GetColorSelected();
	}

	public void SetDefaultMenuItemPrefab(MenuTextMenuItem prefab)
	{
		m_prefabMenuItemDefault = prefab;
	}

	public void SetItemPrefab(int itemId, MenuTextMenuItem prefab)
	{
		// Only items created after this call use the new prefab, because the data is changed and
		// existing instances are left as they are.
		if (m_itemsData.IsIndexValid(itemId))
		{
			m_itemsData[itemId].m_prefabMenuItem = prefab;
		}
	}

	public void SetPlayerId(int playerId)
	{
		m_playerId = playerId;
	}

	/// <summary>
	/// itemId indexes m_items, not m_itemsAll. Choosing the item that is already selected skips
	/// OnSelect but still moves the indicator.
	/// </summary>
	public void SetSelectedItem(int itemId)
	{
		if (m_items.IsIndexValid(itemId))
		{
			var prevSelected = m_selectedItem;
			m_selectedItem = itemId;

			if (prevSelected != itemId)
			{
				if (m_items.IsIndexValid(prevSelected))
				{
					m_items[prevSelected].OnDeselect();
				}
				m_items[m_selectedItem].OnSelect(true);
			}

			UpdateIndicatorPos();
		}
	}

	public int GetSelectedId()
	{
		return m_selectedItem;
	}

	public string GetSelectedString()
	{
		if (m_items.IsIndexValid(m_selectedItem))
		{
			return m_items[m_selectedItem].GetText();
		}
		return string.Empty;
	}

	public void SetSelectedString(string text)
	{
		if (m_items.IsIndexValid(m_selectedItem))
		{
			m_items[m_selectedItem].SetText(text);
		}
	}

	public void SetItemString(int itemId, string text)
	{
		if (m_itemsAll.IsIndexValid(itemId))
		{
			m_itemsAll[itemId].SetText(text);
		}
	}

	public void SetItemEnabled(int itemId, bool enabled)
	{
		if (m_itemsAll.IsIndexValid(itemId))
		{
			m_itemsAll[itemId].SetEnabled(enabled);
			
			if (m_hideDisabledItems)
			{
				// The selection is kept by reference because removing or inserting items shifts
				// the indices in m_items.
				MenuTextMenuItem oldSelectedItem = m_items.IsIndexValid(m_selectedItem) ? m_items[m_selectedItem] : null;
				if (!enabled)
				{
					m_items.Remove(m_itemsAll[itemId]);
					m_itemsAll[itemId].gameObject.SetActive(false);
				}
				else if (!m_items.Contains(m_itemsAll[itemId]))
				{
					// Puts the item back at its data-order position among the navigable items.
					m_items.Insert(GetNavigableIndex(itemId), m_itemsAll[itemId]);
					m_itemsAll[itemId].gameObject.SetActive(true);
				}
				UpdateItemPositions();
				// If the old selection was removed, FindIndex returns -1 and the first enabled
				// item is selected instead.
				m_selectedItem = m_items.FindIndex((MenuTextMenuItem item) => { return item == oldSelectedItem;});
				if (m_selectedItem < 0)
				{
					SelectFirstEnabledItem();
				}
			}
		}
	}

	public void SetItemVisible(int itemId, bool visible)
	{
		// Does nothing when the visibility is already as requested. Unlike SetItemEnabled, this
		// applies whether or not m_hideDisabledItems is set.
		if (m_itemsAll.IsIndexValid(itemId) && m_itemsAll[itemId].GetVisible() != visible)
		{
			m_itemsAll[itemId].SetVisible(visible);
			
			MenuTextMenuItem oldSelectedItem = m_items.IsIndexValid(m_selectedItem) ? m_items[m_selectedItem] : null;			
			if (!visible)
			{
				m_items.Remove(m_itemsAll[itemId]);
				m_itemsAll[itemId].gameObject.SetActive(false);
			}
			else if (!m_items.Contains(m_itemsAll[itemId]))
			{
				m_items.Insert(GetNavigableIndex(itemId), m_itemsAll[itemId]);
				m_itemsAll[itemId].gameObject.SetActive(true);
			}
			UpdateItemPositions();
			m_selectedItem = m_items.FindIndex((MenuTextMenuItem item) => { return item == oldSelectedItem;});
			if (m_selectedItem < 0)
			{
				SelectFirstEnabledItem();
			}
			
		}
	}

	/// <summary>
	/// Destroys every created item, hidden ones included. m_itemsData, the arrows and the callbacks
	/// are left as they are.
	/// </summary>
	public void Clear()
	{
		foreach (var item in m_itemsAll)
		{
			Destroy(item.gameObject);
		}
		m_items.Clear();
		m_itemsAll.Clear();
		m_selectedItem = -1;
		m_scrollOffset = 0;
	}

	/// <summary>
	/// Counts navigable items only, so hidden items are excluded.
	/// </summary>
	public int GetItemCount()
	{
		return m_items.Count;
	}

	/// <summary>
	/// Returns null when there is no owner or when the platform flags exclude the item. Once the
	/// menu object has been switched active, every return restores its earlier active state.
	/// </summary>
	public MenuTextMenuItem AddItem(MenuTextMenuItemData data)
	{
		if (null == m_owner)
		{
			Debug.LogError("No owner for text menu when adding item " + data.m_text);
			return null;
		}
		var wasActive = gameObject.activeSelf;
		if (!wasActive)
		{
			gameObject.SetActive(true);
		}
		if (!data.m_pc && !Constants.PLATFORM_OUYA)
		{
			gameObject.SetActive(wasActive);
			return null;
		}
		if (!data.m_ouya && Constants.PLATFORM_OUYA)
		{
			gameObject.SetActive(wasActive);
			return null;
		}
		GameObject itemPrefab = data.m_prefabMenuItem != null ? data.m_prefabMenuItem.gameObject : m_prefabMenuItemDefault.gameObject;
		float spacing = m_itemSpacing * transform.lossyScale.y;
		float columnSpacing = m_columnSpacing * transform.lossyScale.x;
		// The spawn position is centred on the columns. With 2 columns and 3 existing items, the
		// new item is at column 1, row 1: x = columnSpacing * 0.5 and y = -spacing.
		// UpdateItemPositions then sets the final placement.
		GameObject item = Instantiate(itemPrefab.gameObject, transform.position + new Vector3(columnSpacing * (GetColumn(m_items.Count) - (m_columns - 1) * 0.5f), -spacing * GetRow(m_items.Count), 0.0f), Quaternion.identity) as GameObject;
		item.transform.parent = transform;
		item.transform.localScale = Vector3.one;
		MenuTextMenuItem menuItem = item.GetComponent<MenuTextMenuItem>();
		menuItem.Initialise(m_owner, data);
		m_itemsAll.Add(menuItem);
		// A hidden item still joins m_itemsAll, which keeps m_itemsAll indices aligned with
		// m_itemsData apart from platform skips.
		if ((m_hideDisabledItems && !menuItem.GetEnabled()) || !menuItem.GetVisible())
		{
			menuItem.gameObject.SetActive(false);
		}
		else
		{
			m_items.Add(menuItem);
		}
		// When nothing is selected yet, the first enabled item added becomes the selection.
		if (m_selectedItem == -1 && menuItem.GetEnabled())
		{
			m_selectedItem = m_items.Count - 1;
			menuItem.OnSelect(true);
		}
		UpdateItemPositions();
		gameObject.SetActive(wasActive);
		return menuItem;
	}

	/// <summary>
	/// The same index is used for both lists. Platform flags and visibility are not checked here,
	/// so the item always becomes navigable.
	/// </summary>
	public MenuTextMenuItem InsertItem(int index, MenuTextMenuItemData data)
	{
		if (null == m_owner)
		{
			Debug.LogError("No owner for text menu when adding item " + data.m_text);
			return null;
		}
		var wasActive = gameObject.activeSelf;
		if (!wasActive)
		{
			gameObject.SetActive(true);
		}
		GameObject itemPrefab = data.m_prefabMenuItem != null ? data.m_prefabMenuItem.gameObject : m_prefabMenuItemDefault.gameObject;
		GameObject item = Instantiate(itemPrefab.gameObject) as GameObject;
		item.transform.parent = transform;
		MenuTextMenuItem menuItem = item.GetComponent<MenuTextMenuItem>();
		menuItem.Initialise(m_owner, data);
		m_items.Insert(index, menuItem);
		m_itemsAll.Insert(index, menuItem);

		if (m_selectedItem == -1 && menuItem.GetEnabled())
		{
			m_selectedItem = index;
			menuItem.OnSelect(true);
		}
		else if (m_selectedItem >= index)
		{
			m_selectedItem++;
		}
		UpdateItemPositions();
		gameObject.SetActive(wasActive);
		return menuItem;
	}

	/// <summary>
	/// index refers to m_itemsAll. If the removed item was selected, the first enabled item is
	/// selected instead.
	/// </summary>
	public void RemoveItem(int index)
	{
		if (m_itemsAll.IsIndexValid(index))
		{
			MenuTextMenuItem oldSelectedItem = m_items.IsIndexValid(m_selectedItem) ? m_items[m_selectedItem] : null;
			m_items.Remove(m_itemsAll[index]);
			Destroy(m_itemsAll[index].gameObject);
			m_itemsAll.RemoveAt(index);
			m_selectedItem = m_items.FindIndex((MenuTextMenuItem item) => { return item == oldSelectedItem;});
			if (m_selectedItem < 0)
			{
				SelectFirstEnabledItem();
			}
		}
		UpdateItemPositions();
	}

	/// <summary>
	/// Multiplies the unscaled spacing by the navigable count, ignoring columns and m_maxItems. For
	/// example, 5 items with spacing 10 gives 50.
	/// </summary>
	public float GetHeightApprox()
	{
		float height = 0.0f;
		height = m_itemSpacing * m_items.Count;
		return height;
	}

	/// <summary>
	/// Only gates input handling in Update. The GameObject's active state is left unchanged.
	/// </summary>
	public void SetActive(bool active)
	{
		m_active = active;
	}

	/// <summary>
	/// Leaves m_selectedItem unchanged when no item is enabled.
	/// </summary>
	public void SelectFirstEnabledItem()
	{
		for (int i = 0; i < m_items.Count; ++i)
		{
			if (m_items[i].GetEnabled())
			{
				SetSelectedItem(i);
				break;
			}
		}
	}

	/// <summary>
	/// Walks the same way as NextColumn without moving the selection, and stops at the row's last
	/// column. With 3 columns and item 4 selected, only item 5 is checked.
	/// </summary>
	public bool HasNextColumn()
	{
		int item = m_selectedItem;
		while (item + 1 < m_items.Count && GetColumn(item) < m_columns - 1)
		{
			item++;
			if (m_items[item].GetEnabled())
			{
				return true;
			}
		}
		return false;
	}

	public bool HasPrevColumn()
	{
		int item = m_selectedItem;
		while (item > 0 && GetColumn(item) > 0)
		{
			item--;
			if (m_items[item].GetEnabled())
			{
				return true;
			}
		}
		return false;
	}

	public void RegisterInitCallback(Action callback)
	{
		m_actionsOnInitialise.Add(callback);
	}

	/// <summary>
	/// Removes every callback whose delegate Target is obj.
	/// </summary>
	public void UnregisterInitCallback(UnityEngine.Object obj)
	{
		m_actionsOnInitialise.RemoveAll((Action toRemove) => { return toRemove.Target == obj;});
	}
	#endregion

	#region Monobehaviour Functions
	// Use this for initialization
	void Start ()
	{
		if (!m_initialised)
		{
			Initialise(m_owner);
		}
		
		
		// The up arrow goes one spacing above the origin. The down arrow goes m_maxItems + 1
		// spacings below it, just under the last visible row: with m_maxItems 4 and spacing 10
		// that is 50 below.
		if (m_maxItems > 0 && m_prefabArrow != null)
		{
			m_arrowUp = Instantiate(m_prefabArrow, transform.position + Vector3.up * m_itemSpacing, Quaternion.identity) as GameObject;
			m_arrowUp.transform.parent = transform;
			if (m_prefabMenuItemDefault != null)
			{
				m_arrowUp.GetComponent<exSprite>().color = m_prefabMenuItemDefault.GetColorSelected();
			}
			m_arrowUp.SetActive(false);
			
			m_arrowDown = Instantiate(m_prefabArrow, transform.position + Vector3.up * -m_itemSpacing * (m_maxItems + 1), Quaternion.identity) as GameObject;
			// The negative y scale flips the arrow sprite to point the other way. Both arrows
			// start hidden, and UpdateItemPositions shows them while rows are scrolled out.
			m_arrowDown.transform.localScale = new Vector3(1.0f, -1.0f, 1.0f);
			m_arrowDown.transform.parent = transform;
			if (m_prefabMenuItemDefault != null)
			{
				m_arrowDown.GetComponent<exSprite>().color = m_prefabMenuItemDefault.GetColorSelected();
			}
			m_arrowDown.SetActive(false);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Input is ignored while the menu is inactive, when there is no valid selection, or while
		// the selected item is still actioning.
		if (!m_active || !m_items.IsIndexValid(m_selectedItem) || m_items[m_selectedItem].GetActioning())
		{
			return;
		}
		m_timeSinceScroll += Time.deltaTime;
		var prevSelectedItem = m_selectedItem;
		bool accept = SystemInput.InputDown(eInput.Action, m_playerId) || SystemInput.InputDown(eInput.Start, m_playerId);
		bool hoveringUpper = false;
		bool hoveringLower = false;
        bool onButton = false;
		bool hoveringSelected = false;
		var mousePlayer = SystemPlayers.GetPlayerWithController(eController.Mouse);
		if ((SystemInput.GetMouseActive() && m_playerId < 0) || (mousePlayer != null && mousePlayer.Id == m_playerId)) // only allow mouse control for menus without a player or if this player has mouse control
		{
			// mouse over menu item handling
			// find nearest item to mouse
			int nearestItem = -1;
			float nearestItemDist = float.MaxValue;
			Rect hotspotMax = new Rect(0,0,0,0);
			// Visits only the visible window, from the first item of row m_scrollOffset through
			// row m_scrollOffset + m_maxItems. It grows hotspotMax into the union of the hotspots.
			for (int i = m_scrollOffset * m_columns; i < m_items.Count && (m_maxItems <= 0 || GetRow(i) <= m_scrollOffset + m_maxItems); i++)
			{
				var item = m_items[i];
				Rect hotspot = item.GetHotspot();
				if (i == m_scrollOffset * m_columns)
				{
					hotspotMax = new Rect(hotspot);
				}
				hotspotMax = hotspotMax.Encapsulate(hotspot);
                if (item != null && item.GetEnabled() && SystemInput.GetMouseOver(hotspot, m_playerId))
                {
                    onButton = true;
                    var dist = (SystemInput.GetMousePos() - (Vector2)item.transform.position).sqrMagnitude;
                    // When several enabled hotspots contain the mouse, the item whose position is
                    // nearest by squared distance wins.
                    if (dist < nearestItemDist)
                    {
                        nearestItem = i;
                        nearestItemDist = dist;
                    }
                }

			}
			// select the nearest item to the mouse
			if (nearestItem >= 0 && nearestItem != m_selectedItem)
			{
				m_selectedItem = nearestItem;
				m_items[prevSelectedItem].OnDeselect();
				m_items[m_selectedItem].OnSelect(false);
			}

			// mouse over given position
			if (nearestItem >= 0)
			{
				m_items[nearestItem].OnMouseOver(SystemInput.GetMousePos() - (Vector2)m_items[nearestItem].transform.position);
			}

			if (!onButton)
			{
				// A mouse click that lands on no enabled item cancels accept for this frame.
				if (SystemInput.InputDown(eInput.Action, eController.Mouse) || SystemInput.InputDown(eInput.Start, eController.Mouse))
				{
					accept = false;
				}
			}
			// 10-unit strips just above and below the hotspot union act as hover scroll zones.
			hoveringUpper = SystemInput.GetMouseOver(new Rect(hotspotMax.xMin,hotspotMax.yMax,hotspotMax.width,10.0f), m_playerId);
			hoveringLower = SystemInput.GetMouseOver(new Rect(hotspotMax.xMin,hotspotMax.yMin - 10.0f,hotspotMax.width,10.0f), m_playerId);
			hoveringSelected = SystemInput.GetMouseOver(hotspotMax, m_playerId);
		}
		
		if (accept)
		{
			if (m_items.IsIndexValid(m_selectedItem))
			{
				m_items[m_selectedItem].OnAction();
			}
		}
		else if (!hoveringSelected)
		{
			if (SystemInput.InputDown(eInput.Up, m_playerId))
			{	if (PrevRow())
				{
					m_items[prevSelectedItem].OnDeselect();
					m_items[m_selectedItem].OnSelect(false);
				}
			}
			else if (SystemInput.InputDown(eInput.Down, m_playerId))
			{
				// Navigation helpers only change m_selectedItem, so the caller makes the
				// OnDeselect and OnSelect calls.
				if (NextRow())
				{
					m_items[prevSelectedItem].OnDeselect();
					m_items[m_selectedItem].OnSelect(false);
				}
			}
			else if (SystemInput.InputDown(eInput.Left, m_playerId))
			{	if (PrevColumn())
				{
					m_items[prevSelectedItem].OnDeselect();
					m_items[m_selectedItem].OnSelect(false);
				}
			}
			else if (SystemInput.InputDown(eInput.Right, m_playerId))
			{
				if (NextColumn())
				{
					m_items[prevSelectedItem].OnDeselect();
					m_items[m_selectedItem].OnSelect(false);
				}
			}
		}

		// Scrolls only when there are more rows than fit. With 2 columns and 9 items, GetRow(9) is
		// 4.
		if (m_maxItems > 0 && GetRow(m_items.Count) > m_maxItems)
		{
			if (hoveringSelected || hoveringUpper || hoveringLower)
			{
				// Hover scrolling is throttled by SCROLL_DELAY, and each step also moves the
				// selection one row.
				if (m_timeSinceScroll > SCROLL_DELAY)
				{
					prevSelectedItem = m_selectedItem;
					m_timeSinceScroll = 0;
					if (hoveringUpper)
					{
						if (m_scrollOffset > 0)
						{
							m_scrollOffset--;
							if (PrevRow())
							{
								m_items[prevSelectedItem].OnDeselect();
								m_items[m_selectedItem].OnSelect(false);
							}
						}
					}
					if (hoveringLower)
					{
						if (m_scrollOffset + m_maxItems < GetRow(m_items.Count - 1))
						{
							m_scrollOffset++;
							if (NextRow())
							{
								m_items[prevSelectedItem].OnDeselect();
								m_items[m_selectedItem].OnSelect(false);
							}
						}
					}
				}
			}
			else
			{
				// Keeps one row of margin around the selection. With offset 3 and selected row 2,
				// the offset drops to 1.
				while (GetSelectedRow() - 1 < m_scrollOffset && m_scrollOffset > 0)
				{
					m_scrollOffset--;
				}
				// With m_maxItems 4, offset 0 and selected row 5, the offset rises to 2, so row 6
				// stays visible below the selection. The offset never passes the last row minus
				// m_maxItems.
				while (GetSelectedRow() + 1 > m_maxItems + m_scrollOffset && m_scrollOffset + m_maxItems < GetRow(m_items.Count - 1))
				{
					m_scrollOffset++;
				}
			}
			UpdateItemPositions();
		}
		UpdateIndicatorPos();
	}
	#endregion

	#region private Functions
	/// <summary>
	/// Hides items whose row falls outside the window and toggles the arrows to match. Visible
	/// items are placed by the counter itemCount rather than by i, so the first visible row sits at
	/// the origin.
	/// </summary>
	void UpdateItemPositions()
	{
		bool showArrowUp = false;
		bool showArrowDown = false;
		int itemCount = 0;
		for (int i = 0; i < m_items.Count; ++i)
		{
			var item = m_items[i];
			if (m_maxItems > 0 && GetRow(i) < m_scrollOffset)
			{
				showArrowUp = true;
				item.gameObject.SetActive(false);
			}
			else if (m_maxItems > 0 && GetRow(i) > m_maxItems + m_scrollOffset)
			{
				showArrowDown = true;
				item.gameObject.SetActive(false);
			}
			else
			{
				item.gameObject.SetActive(true);
				item.transform.position = transform.position + new Vector3(m_columnSpacing * (GetColumn(itemCount) - (m_columns - 1) * 0.5f), GetRow(itemCount) * -m_itemSpacing, 0.0f);
				itemCount++;
			}
			
		}
		if (m_arrowUp != null)
		{
			m_arrowUp.SetActive(showArrowUp);
		}
		if (m_arrowDown != null)
		{
			m_arrowDown.SetActive(showArrowDown);
		}
	}

	/// <summary>
	/// The indicator is created once and then reparented under the selected item, so it moves with
	/// that item.
	/// </summary>
	void UpdateIndicatorPos()
	{
		if (m_prefabIndicator != null && m_items.IsIndexValid(m_selectedItem))
		{
			Vector3 indicatorPosition = m_items[m_selectedItem].transform.position;
			if (m_indicator == null)
			{
				m_indicator = Instantiate(m_prefabIndicator, indicatorPosition, Quaternion.identity) as GameObject;
			}
			else
			{
				m_indicator.transform.position = indicatorPosition;
			}
			m_indicator.transform.parent = m_items[m_selectedItem].transform;
			m_indicator.transform.localScale = Vector3.one;
		}
	}

	int GetSelectedRow()
	{
		return  m_selectedItem / m_columns;
	}

	int GetSelectedColumn()
	{
		return  m_selectedItem % m_columns;
	}

	int GetRow(int item)
	{
		return item / m_columns;
	}

	int GetColumn(int item)
	{
		return item % m_columns;
	}

	/// <summary>
	/// Counts the m_itemsAll entries before itemId that are in m_items. If items 0 and 2 are
	/// navigable, itemId 3 gives 2.
	/// </summary>
	int GetNavigableIndex(int itemId)
	{
		int index = 0;
		for (int i = 0; i < itemId; ++i)
		{
			if (m_items.Contains(m_itemsAll[i]))
			{
				index++;
			}
		}
		return index;
	}
	
	/// <summary>
	/// Steps down through the same column, skipping disabled items. Failing that, with several
	/// columns, it picks the last enabled item after the current one. With 3 columns, 7 items and
	/// item 5 selected, item 8 does not exist, so item 6 is chosen. Returns whether the selection
	/// moved.
	/// </summary>
	bool NextRow()
	{
		int item = m_selectedItem;
		while (item + m_columns < m_items.Count)
		{
			item += m_columns;
			if (m_items[item].GetEnabled())
			{
				m_selectedItem = item;
				return true;
			}

		}
		if (m_columns > 1)
		{
			for (int i = m_items.Count-1; i >= 0 && i > m_selectedItem; --i)
			{
				if (m_items[i].GetEnabled())
				{
					m_selectedItem = i;
					return true;
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Mirrors NextRow: it steps up through the column, then falls back to the lowest-index enabled
	/// item before the current one.
	/// </summary>
	bool PrevRow()
	{
		int item = m_selectedItem;
		while (item - m_columns >= 0)
		{
			item -= m_columns;
			if (m_items[item].GetEnabled())
			{
				m_selectedItem = item;
				return true;
			}
		}
		if (m_columns > 1)
		{
			for (int i = 0; i < m_items.Count && i < m_selectedItem; ++i)
			{
				if (m_items[i].GetEnabled())
				{
					m_selectedItem = i;
					return true;
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Moves right only within the current row, skipping disabled items.
	/// </summary>
	bool NextColumn()
	{
		int item = m_selectedItem;
		while (item + 1 < m_items.Count && GetColumn(item) < m_columns - 1)
		{
			item++;
			if (m_items[item].GetEnabled())
			{
				m_selectedItem = item;
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Moves left only within the current row, skipping disabled items.
	/// </summary>
	bool PrevColumn()
	{
		int item = m_selectedItem;
		while (item > 0 && GetColumn(item) > 0)
		{
			item--;
			if (m_items[item].GetEnabled())
			{
				m_selectedItem = item;
				return true;
			}
		}
		return false;
	}
	#endregion
}
