/*
 * Moves a value toward a target at a speed shaped by a curve of the remaining distance, with
 * overloads for vectors and floats. The result lands exactly on the target once the distance is
 * under 0.0001 or under one step.
 */
using System;
using UnityEngine;

[Serializable]
public class PositionTracker
{
    public AnimationCurve VelocityFunction = AnimationCurve.Linear(0, 0, 1, 1);
    public float VelocityScale = 1;

    public Vector3 Step(Vector3 from, Vector3 to, float deltaTime)
    {
        var diff = to - from;
        var distance = diff.magnitude;
        
        var speed = VelocityScale * VelocityFunction.Evaluate(distance) * deltaTime;
        
        // With the default linear curve and scale 1, a distance of 0.5 and deltaTime 0.5 give a
        // speed of 0.25, so the step leaves 0.25 still to go.
        return distance < 0.0001f ? to : distance < speed ? to : from + diff.normalized * speed;
    }

    public float Step(float from, float to, float deltaTime)

    {
        var diff = to - from;
        var distance = Mathf.Abs(diff);
        var speed = VelocityScale * VelocityFunction.Evaluate(distance) * deltaTime;
        return distance < 0.0001f ? to : distance < speed ? to : from + Mathf.Sign(diff) * speed;
    }
    
}
