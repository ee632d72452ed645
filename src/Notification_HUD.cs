/*
 * Declares an empty public class that has no fields or methods.
 */
using UnityEngine;

#region HUD_Toast
public class Notification_HUD
{	
}
#endregion
