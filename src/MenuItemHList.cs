/*
 * Turns a menu item into a left/right chooser by appending "Left" or "Right" to the item's
 * original message before the base action sends it. The keyboard picks a side while the item is
 * selected, and a mouse click picks a side from the pointer's horizontal offset.
 */
using UnityEngine;

public class MenuItemHList : MenuTextMenuItem
{
    private string m_originalMessage = string.Empty;
    private bool m_mouseOver;
    private Vector2 m_mouseOffset = Vector2.zero;

    public override void Initialise(GameObject messageObject, MenuTextMenuItemData data)
    {
        base.Initialise(messageObject, data);
        // Kept so that each choice appends to the plain message, and suffixes never pile up.
        m_originalMessage = m_message;
    }

    public override void OnAction()
    {
        if (m_mouseOver)
        {
            // A click within 10 units either side does nothing; for example, an offset of x = 4
            // fires no action.
            if (m_mouseOffset.x < -10f)
            {
                m_message = m_originalMessage + "Left";
                base.OnAction();
            }
            else if (m_mouseOffset.x > 10f)
            {
                m_message = m_originalMessage + "Right";
                base.OnAction();
            }
        }
    }

    public override void OnMouseOver(Vector2 offset)
    {
        base.OnMouseOver(offset);
        m_mouseOver = true;
        m_mouseOffset = offset;
    }

    private void Update()
    {
        base.Update();
        if (m_selected)
        {
            if (SystemInput.InputDown(eInput.Left))
            {
                m_message = m_originalMessage + "Left";
                base.OnAction();
            }
            else if (SystemInput.InputDown(eInput.Right))
            {
                m_message = m_originalMessage + "Right";
                base.OnAction();
            }
        }

        // Cleared every frame, so m_mouseOver stays true only until OnMouseOver reports the
        // pointer again.
        m_mouseOver = false;
    }
}
