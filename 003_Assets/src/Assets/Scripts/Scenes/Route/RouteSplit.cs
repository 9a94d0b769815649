/*
 * Fades a split marker in and out by distance from the main camera, applying one alpha to every UI
 * Graphic under it and to the SplitSphere mesh.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RouteSplit : RouteObject {
    private const float SPLIT_DISTANCE = 500; // 500m distance to split

    private float lastTitleAlpha;

    private void Start() {
    }

    protected override void Update() {
        base.Update();

        if (route == null || trainingController == null) return;

        // Dividing by route.scale converts the world distance to route distance, which is compared
        // against the 500 split distance.
        float distance = Vector3.Distance(transform.position, Camera.main.transform.position) / route.scale;

        float titleAlpha = 0;
        // Alpha ramps up over the last 50 before the split. At distance 475, (500 - 475) / 50 =
        // 0.5 gives 0.4. Below 450 it holds at 0.8, and at 500 or more it is 0.
        if (distance < SPLIT_DISTANCE && (SPLIT_DISTANCE - distance) < 50) {
            titleAlpha = Mathf.Lerp(0f, 0.8f, (SPLIT_DISTANCE - distance) / 50);
        } else if (distance < SPLIT_DISTANCE) {
            titleAlpha = 0.8f;
        }

        // lastAplha is subtracted and the result is floored at zero, so alpha never goes negative.
        titleAlpha = Math.Max(0, titleAlpha - lastAplha);

        // Alpha changes by at most Time.deltaTime per frame, so fading from 0 to 0.8 takes at
        // least 0.8 seconds.
        if (Math.Abs(titleAlpha - lastTitleAlpha) > Time.deltaTime) {
            if (titleAlpha > lastTitleAlpha) {
                titleAlpha = lastTitleAlpha + Time.deltaTime;
            } else {
                titleAlpha = lastTitleAlpha - Time.deltaTime;
            }
        }

        lastTitleAlpha = titleAlpha;

        Transform line = transform.Find("SplitLine");
        Transform sphere = transform.Find("SplitSphere");
        Transform name = transform.Find("SplitName");

        Graphic[] graphics = GetComponentsInChildren<Graphic>();
        foreach (Graphic graphic in graphics) {
            Color c = graphic.color;
            c.a = titleAlpha;
            graphic.color = c;
        }

        MeshRenderer meshRenderer = transform.Find("SplitSphere").gameObject.GetComponent<MeshRenderer>();
        Color color = meshRenderer.sharedMaterial.color;
        color.a = titleAlpha;
        // A property block sets the colour on this renderer only, leaving the shared material
        // unchanged for other splits.
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        meshRenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetColor("_Color", color);
        meshRenderer.SetPropertyBlock(propertyBlock);
    }
}
