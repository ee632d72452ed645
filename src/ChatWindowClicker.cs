using System;
using UnityEngine;

//----------------------------------------------
// Custom class to handle the custom chat functionality
//----------------------------------------------
public class ChatWindowClicker : MonoBehaviour
{
    /// <summary>
    /// Reference to the panel that should be draggable.
    /// </summary>

    public UIScrollView draggablePanel;

    bool m_pressed = false;

    // Obsolete, use 'draggablePanel' instead.
    [HideInInspector][SerializeField] UIPanel panel;

    void Awake()
    {
        if (panel != null)
        {
            if (draggablePanel == null)
            {
                draggablePanel = panel.GetComponent<UIScrollView>();

                if (draggablePanel == null)
                {
                    draggablePanel = panel.gameObject.AddComponent<UIScrollView>();
                }
            }

            panel = null;
        }
    }

    void Start()
    {
        if (draggablePanel == null)
        {
            draggablePanel = NGUITools.FindInParents<UIScrollView>(gameObject);
        }
    }

    void OnPress(bool pressed)
    {
        if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null)
        {
            draggablePanel.Press(pressed);

            if (!m_pressed && pressed)
            {
                 m_pressed = true;
            }

            if (m_pressed && !pressed)
            {
                CGame myGame = GameObject.Find("GameController").GetComponent<CGame>();
            }
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null)
        {
            draggablePanel.Drag();
            m_pressed = false;
        }
    }

#if !UNITY_4_1
    void OnScroll(float delta)
    {
        if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null)
        {
            draggablePanel.Scroll(delta);
        }
    }
#endif
}
