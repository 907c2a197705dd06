/*
 * Fills and shows a store item panel with title, wrapped description, gold cost and an optional
 * animated portrait. It toggles between the buy and no-buy containers, and only the text of the
 * visible one is set.
 */
using UnityEngine;

public class GUIStore : MonoBehaviour
{
	// --------------------------------
	// INSPECTOR
	// --------------------------------
	[SerializeField] private TextMesh m_textTitle;
	[SerializeField] private GUIText m_textDescription;
	[SerializeField] private TextMesh m_textBuy;
	[SerializeField] private TextMesh m_textNoBuy;
	[SerializeField] private TextMesh m_textCost;
	[SerializeField] private GameObject m_containerBuy;
	[SerializeField] private GameObject m_containerNoBuy;
	[SerializeField] private exSpriteAnimation m_portrait;

	// --------------------------------
	// PRIVATE
	// --------------------------------
	private static readonly string ANIM_NAME = "a";

	// --------------------------------
	// PUBLIC METHODS
	// --------------------------------
	public void Show(string title, string description, string buyText, string noBuyText, exSpriteAnimClip portrait, int gold, bool canBuy)
	{
		gameObject.SetActive(true);

		m_textTitle.text = title;
		m_textDescription.SetText(description);
		m_textCost.text = gold.ToString();

		m_containerBuy.SetActive(canBuy);
		m_containerNoBuy.SetActive(!canBuy);
		if (canBuy) m_textBuy.text = buyText;
		else m_textNoBuy.text = noBuyText;

		if (portrait != null)
		{
			// Removes the first existing animation before adding the new clip under the fixed name
			// ANIM_NAME, so each call plays the portrait passed to it.
			if (m_portrait.animations.Count > 0)
			{
				m_portrait.RemoveAnimation(m_portrait.animations[0]);
			}
			m_portrait.AddAnimation(ANIM_NAME, portrait);
			m_portrait.Play(ANIM_NAME);
			m_portrait.gameObject.SetActive(true);
		}
		else
		{
			// With no portrait clip, the portrait object is hidden, not cleared.
			m_portrait.gameObject.SetActive(false);
		}
	}
}
