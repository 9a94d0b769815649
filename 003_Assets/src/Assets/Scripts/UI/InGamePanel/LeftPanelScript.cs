/*
 * On phone-sized screens, after the base scaling runs, moves the panel's anchored x to -160 and
 * tightens its vertical layout spacing to 5.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeftPanelScript : PhoneSizeScalingScript {
    private const float PhoneItemSpacing = 5;
    private const float PhoneContentWidth = 160;
    private const float PhonePosition = -160;

    public override void SetPhoneSize() {
        base.SetPhoneSize();
        RectTransform b = GetComponent<RectTransform>();
        Vector2 offset = b.anchoredPosition;
        offset.x = PhonePosition;
        b.anchoredPosition = offset;

        VerticalLayoutGroup g = GetComponent<VerticalLayoutGroup>();
        g.spacing = PhoneItemSpacing;
    }
}
