// Stand-in for the UI gradient helpers (UIGradientUtils, Matrix2x3) that UITextGradient calls.
using System;
using UnityEngine;

public struct Matrix2x3
{
    public float m00, m01, m02, m10, m11, m12;

    public Matrix2x3(float m00, float m01, float m02, float m10, float m11, float m12)
    {
        this.m00 = m00; this.m01 = m01; this.m02 = m02;
        this.m10 = m10; this.m11 = m11; this.m12 = m12;
    }

    public static Vector2 operator *(Matrix2x3 m, Vector2 v)
    {
        return new Vector2(m.m00 * v.x + m.m01 * v.y + m.m02, m.m10 * v.x + m.m11 * v.y + m.m12);
    }
}

public static class UIGradientUtils
{
    // The corners of a quad in vertex order: top left, top right, bottom right, bottom left.
    public static readonly Vector2[] VerticePositions = { new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f), new Vector2(0f, 0f) };

    // The unit direction of an angle in degrees (0 is +x).
    public static Vector2 RotationDir(float angle)
    {
        double rad = angle * Math.PI / 180.0;
        return new Vector2((float)Math.Cos(rad), (float)Math.Sin(rad));
    }

    // Maps a point of rect into the gradient's space, 0..1 across the rect: x along dir, y across it (so angle 0 gives the vertical position).
    public static Matrix2x3 LocalPositionMatrix(Rect rect, Vector2 dir)
    {
        float cos = dir.x, sin = dir.y;
        Vector2 c = new Vector2(rect.x + rect.width / 2f, rect.y + rect.height / 2f);
        return new Matrix2x3(cos / rect.width, sin / rect.width, 0.5f - (c.x * cos + c.y * sin) / rect.width,
            -sin / rect.height, cos / rect.height, 0.5f - (-c.x * sin + c.y * cos) / rect.height);
    }
}
