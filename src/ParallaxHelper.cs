using UnityEngine;

/// <summary>
/// Parallax arithmetic for background layers: how far the followed target may travel, where a
/// layer stands for a target position, and the shift from device tilt.
/// </summary>
public static class ParallaxHelper
{
    /// <summary>
    /// Half the area that the target can travel over: half the size less the half height in view,
    /// at least 1 on each axis.
    /// </summary>
    public static Vector2 CalculateRange(Vector2 size, float orthographicSize)
    {
        return new Vector2(Mathf.Max(size.x * 0.5f - orthographicSize, 1f), Mathf.Max(size.y * 0.5f - orthographicSize, 1f));
    }

    /// <summary>
    /// Clamps the target into the range, then moves the layer from its original offset against the
    /// target by up to sideOffset (times the layer's scale over maxScale). An axis with max above
    /// min is clamped between them.
    /// </summary>
    public static Vector3 MoveObject(ref Vector3 target, Vector2 range, float maxScale, float currentScale, float objectScale,
        Vector2 sideOffset, Vector3 originalOffset, Vector2 min, Vector2 max)
    {
        target.x = Mathf.Clamp(target.x, -range.x, range.x);
        target.y = Mathf.Clamp(target.y, -range.y, range.y);
        var factor = maxScale > 0f ? objectScale / maxScale : 1f;
        var result = originalOffset;
        result.x -= target.x / range.x * sideOffset.x * factor;
        result.y -= target.y / range.y * sideOffset.y * factor;
        if (max.x > min.x) result.x = Mathf.Clamp(result.x, min.x, max.x);
        if (max.y > min.y) result.y = Mathf.Clamp(result.y, min.y, max.y);
        return result;
    }

    /// <summary>
    /// Eases the tilt shift toward the device acceleration times coefficient and scale, and moves
    /// the position by the change since the last call.
    /// </summary>
    public static Vector3 Tilt(ref Vector3 tiltOffset, ref Vector2 previousTiltOffset, Vector2 coefficient, float scale, Vector3 position)
    {
        var acceleration = Input.acceleration;
        var tilt = Vector2.Lerp(previousTiltOffset, Vector2.Scale(new Vector2(acceleration.x, acceleration.y), coefficient) * scale, 0.1f);
        tiltOffset = position + new Vector3(tilt.x - previousTiltOffset.x, tilt.y - previousTiltOffset.y, 0f);
        previousTiltOffset = tilt;
        return tiltOffset;
    }
}
