/*
 * Static helpers for the horizontal x-z plane: the length of a vector ignoring y, and the yaw
 * angle in degrees for a direction.
 */
using System;
using UnityEngine;

class C3DMath
{
	// Static methods
    public static float Magnitude2D ( Vector3 vec )
    {
        return (float) Math.Sqrt ( vec.x * vec.x + vec.z * vec.z ) ;
    }

    public static float Magnitude2DSquared ( Vector3 vec )
    {
        return vec.x * vec.x + vec.z * vec.z ;
    }

    public static float GetYAngleForDirection(Vector3 direction)
    {
        float angle = 0;
        // Pure x directions are handled by hand: +x gives 270, -x gives 90, and a zero vector
        // stays 0. Every other case uses Atan2 of the negated components, so it lies between -180
        // and 180; for example (1,0,1) gives Atan2(-1,-1), which is -135.
        if(direction.z == 0)
        {
            if(direction.x > 0)
            {
                angle = 270;
            }
            else if(direction.x < 0)
            {
                angle = 90;
            }
        }
        else
        {
            float theta = Mathf.Atan2 ( -direction.x, -direction.z) ;
            angle = theta * 180 / Mathf.PI;
        } 

        return angle;
    }
}
