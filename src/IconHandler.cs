/*
 * Passes touch input on its game object to an IIconProcessor: press, release, click and drag
 * events are forwarded with this object as the argument, and nothing is forwarded until
 * setProcessor has stored a processor.
 */
using UnityEngine;

public class IconHandler : MonoBehaviour
{
	internal IIconProcessor m_IconProcessor;
	
	private void Start()
	{
		
	}
	
	
	
	
	internal void setProcessor(IIconProcessor processor)
	{
		m_IconProcessor = processor;
		// Also subscribes to the UI listener's drag event, which supplies a drag delta that OnDrag
		// does not get.
		UIEventListener.Get(this.gameObject).onDrag += this.Dragging;
	}
	
	private void Update()
	{
		
	}
	
	private void OnPress( bool up )
	{
		if( m_IconProcessor != null )
		{
			if( up )
			{
				m_IconProcessor.IconPressed(gameObject);
			}else
			{
				m_IconProcessor.IconUp(gameObject);
			}
		}
	}
	private void OnDrag()
	{
		if( m_IconProcessor != null )
		{
			m_IconProcessor.IconDragged(gameObject);
		}
	}
	/// <summary>
	/// The g argument is ignored, and this handler's own object is sent with the delta instead.
	/// </summary>
	private void Dragging( GameObject g, Vector2 dragAmount)
	{
		if( m_IconProcessor != null )
		{
			m_IconProcessor.IconDragged(gameObject, dragAmount);
		}
	}
	private void OnMouseUp()
	{
		
	}
	private void OnClick()
	{
		if( m_IconProcessor != null )
		{
			m_IconProcessor.IconClicked(gameObject);
		}
	}
}
