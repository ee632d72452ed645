/*
 * Maps an event kind to a fresh event object whose eventData string carries its payload; each
 * CreateEvent call allocates a new instance.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public enum CelticHeroesEvent
{
    PlaySound,
    PlayMusic
}

public class BaseEvent
{
    public string eventData;
}

public class EventFactory
{
        public static BaseEvent CreateEvent( CelticHeroesEvent type )
        {
            switch ( type )
            {
                case CelticHeroesEvent.PlaySound:
                    return new SoundEvent();
                case CelticHeroesEvent.PlayMusic:
                    return new MusicEvent();
                // Values outside the enum, such as a cast integer, land here and yield null.
                default:
                    break;
            }
            return null;
        }

}

public class SoundEvent : BaseEvent
{
    public SoundEvent()
    {
        
    }

}

public class MusicEvent : BaseEvent
{
    
}
