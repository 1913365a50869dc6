/*
 * UI mesh effect that tints each vertex along a two-color gradient whose direction is set by
 * m_angle. The direction is turned into a matrix over the unit square, and each vertex's corner
 * position is mapped through it to pick a blend factor.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Effects/Text Gradient")]
public class UITextGradient : BaseMeshEffect
{
    public Color m_color1 = Color.white;
    public Color m_color2 = Color.white;

    [Range(-180, 180)]
    public float m_angle = 0;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!enabled)
            return;

        var rect = graphic.rectTransform.rect;

        var localDir = UIGradientUtils.RotationDir(m_angle);
        var localPositionMatrix = UIGradientUtils.LocalPositionMatrix(new Rect(0f, 0f, 1f, 1f), localDir);

        UIVertex uiVertex           = new UIVertex();
        Vector2  normalizedPosition = new Vector2();
        Vector2  localPosition      = new Vector2();
        Color    lerpColor          = new Color();

        for (int i = 0; i < vh.currentVertCount; i++)
        {
            vh.PopulateUIVertex(ref uiVertex, i);

            // Treats vertices in groups of four and takes the unit-square corner that matches this
            // vertex's place in its quad.
            normalizedPosition = UIGradientUtils.VerticePositions[i % 4];
            localPosition      = localPositionMatrix * normalizedPosition;
            // A mapped y of 0 gives m_color2 and a y of 1 gives m_color1.
            lerpColor          = Color.Lerp(m_color2, m_color1, localPosition.y);

            // Multiplying keeps the text's own color and alpha beneath the gradient.
            uiVertex.color *= lerpColor;
            vh.SetUIVertex(uiVertex, i);
        }
    }
}
