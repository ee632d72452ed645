using UnityEngine;
using Lidgren.Network;

/// <summary>
/// Camera pan from one position and angle pair to another over a NetTime interval, with eased start
/// and end.
/// </summary>
internal class CPan
{
	private Vector3 m_StartPanPos;
	private Vector3 m_EndPanPos;
	private double m_easeInTime = 0.2;
	private double m_easeOutTime = 0.2;
	
	private float m_StartPanXAngle;
	private float m_StartPanYAngle;
	
	internal float m_EndPanXAngle;
	internal float m_EndPanYAngle;
	
	internal Vector3 m_CurrentPanPos;
	internal float m_CurrentPanXAngle;
	internal float m_CurrentPanYAngle;
	private double m_StartTime;
	private double m_EndTime;
	
	private bool m_isfinished;
	private float m_progress;
	
	public CPan(Vector3 startPanPos, Vector3 endPanPos, 
		float startPanXAngle, float startPanYAngle,
		float endPanXAngle, float endPanYAngle,
		double startTime, double endTime) 
	{
		m_StartPanPos = startPanPos;
		m_EndPanPos = endPanPos;
		
		// Example: start 350 and end 10 gives start -10, so the pan turns 20 degrees instead of
		// 340. The opposite direction is corrected the same way.
		if((startPanXAngle - endPanXAngle) > 180) 
		{
			startPanXAngle -= 360;
		}
		else if((endPanXAngle - startPanXAngle) > 180) 
		{
			startPanXAngle += 360;
		}
		
		m_StartPanXAngle = startPanXAngle;
		m_StartPanYAngle = startPanYAngle;
		
		m_EndPanXAngle = endPanXAngle;
		m_EndPanYAngle = endPanYAngle;
		
		m_StartTime = startTime;
		m_EndTime = endTime;
		
		// A start after the end finishes the pan at once at its end values.
		if(m_StartTime > m_EndTime)
		{
			m_isfinished = true;
			
			m_CurrentPanPos = m_EndPanPos;
			m_CurrentPanXAngle = m_EndPanXAngle;
			m_CurrentPanYAngle = m_EndPanYAngle;
			m_progress = 1.0f;
		}
		else
		{
			m_isfinished = false;
			
			m_CurrentPanPos = m_StartPanPos;
			m_CurrentPanXAngle = m_StartPanXAngle;
			m_CurrentPanYAngle = m_StartPanYAngle;
			m_progress = 0.0f;
		}
	}
	
	/// <summary>
	/// Sets the ease-in and ease-out fractions together, as fractions of the whole pan.
	/// </summary>
	internal double EaseIn {
		set { m_easeOutTime = value; m_easeInTime = value; }
	}
	
	internal bool update() 
	{
		if((m_EndTime - m_StartTime) == 0.0)
		{
			// avoid div by 0
			m_progress = 1.0f;
		}
		else
		{
			// Progress is a 0..1 fraction of the interval and is clamped only at the top; before
			// the start time it is negative.
			m_progress = (float)((NetTime.Now - m_StartTime) / (m_EndTime - m_StartTime));
			
			// stop easing in after a certain point - not sure how it will affect 
			// on slow devices that don't update regulary, so may as well add it.
		
			if(m_easeOutTime > 0.0)
			{
				double p = m_progress;
				if(m_progress < m_easeInTime)
				{
					// Example with ease 0.2: progress 0.1 gives l 0.5, and the curve rises from 0
					// to ease/2 over the ease-in part.
					double l = m_progress / m_easeInTime;
					
					// using COS is kinda of like an s shaped function.
					float cos = 1 + Mathf.Cos((float)(Mathf.PI + (l * Mathf.PI/2)));
					p = (m_easeInTime/2) * cos;
				}
				else if (m_progress < 1.0-m_easeOutTime)
				{
					// The middle part runs linearly from ease-in/2 to 1 - ease-out/2, so the eased
					// parts join it without a jump.
					double cd = 1.0 - m_easeInTime - m_easeOutTime;
					double nl = (m_progress - m_easeInTime) / cd;
					p = m_easeInTime/2;
					
					// range of x = starts easieData.Time/2, added with xi/2 sub easieDataTime
					double range = 1.0 - ( m_easeOutTime + m_easeInTime ) / 2;
					p += range * nl;
				}
				else if (m_progress < 1.0f)
				{
					// Ends at exactly 1 when ml reaches 1, since cos(0) is 1.
					p = 1.0 - m_easeOutTime / 2;
					double ml = (m_progress - (1.0-m_easeOutTime)) / m_easeOutTime;
					
					//the mirror version of easing in
					float cos = Mathf.Cos((float)( -(1.0-ml) * Mathf.PI/2));
					p += (m_easeOutTime/2) * cos;
				}
				m_progress = (float)p;
			}
		}
		
		if(m_progress >= 1.0f)
		{
			m_progress = 1.0f;
			m_isfinished = true;
		}
		
		m_CurrentPanPos = m_StartPanPos + (m_EndPanPos - m_StartPanPos) * m_progress;
		m_CurrentPanXAngle = m_StartPanXAngle + (m_EndPanXAngle - m_StartPanXAngle) * m_progress;
		m_CurrentPanYAngle = m_StartPanYAngle + (m_EndPanYAngle - m_StartPanYAngle) * m_progress;
		
		return m_isfinished;
	}
	
}
