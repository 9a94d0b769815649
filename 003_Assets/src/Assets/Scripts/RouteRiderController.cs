/*
 * Places one rider model on a route every frame, fades it with distance, drives its animator from
 * live power, cadence and speed, and floats a name label and an FTP label above it. Start caches
 * the LOD renderers by child name. LateUpdate then reads the assigned IRouteRider, positions the
 * model through UpdateRiderTransform, enables or disables renderers, and calls SetupTransparency
 * and UpdateTitle before setting animator parameters and triggers. Several fields (lastRiderAplha,
 * lastTitleAlpha, last_anim_*, last_training_paused, last_ride_stopped) carry state from one frame
 * to the next. Start must have run and Rider must be set before LateUpdate does any work.
 */
using Assets.Scripts;
using MPCommon;
using MPCommon.Messages;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RouteRiderController : MonoBehaviour
{
    /// <summary>
    /// When true, FinalUserSexToUse picks the male material layout whatever the rider's own sex is.
    /// </summary>
    public bool IsGhostRider;
    public GameObject namePrefab;
    public GameObject ftpPrefab;

    [Range(1, 3)]
    public float titleScale;
    public LayerMask titleLayerMask;

    /// <summary>
    /// Distances are in route units: camera distances are divided by Route.scale before they are
    /// compared with these. Past NameVisibleDistance the label scale weight is 0, so labels shrink
    /// to nothing.
    /// </summary>
    public const float NameVisibleDistance = 500;
    /// <summary>
    /// Besides limiting the FTP label, this also serves as the cut-off range in
    /// GetCollisionParameter.
    /// </summary>
    public const float FtpVisibleDistance = 30;
    /// <summary>
    /// Beyond this the renderers are switched off, and the last 10 units before it fade the model
    /// out.
    /// </summary>
    public const float ModelRenderingDistance = 100;

    [HideInInspector]
    public bool showTitle;
    [HideInInspector]
    public GameObject nameGameObject;
    [HideInInspector]
    public GameObject ftpGameObject;
    private Text ftpLabel;
    private Outline ftpLabelOutline;
    private Text ftpValue;
    private Outline ftpValueOutline;
    private Image ftpProgress;
    private Animator riderAnimator;
    private Transform bikeTransform;
    /// <summary>
    /// Set after the first finished frame, so the finish time and the win trigger are recorded only
    /// once per finish.
    /// </summary>
    private bool winTrigged;
    /// <summary>
    /// Records whether the alpha material set is currently assigned, so materials are swapped only
    /// when this changes.
    /// </summary>
    private bool alphaShaders;

    private DateTime finishedTime = DateTime.MinValue;

    public Transform wheel_front;
    public Transform wheel_rear;

    [UnityEngine.Header("Alpha materials")]
    public Material materialBody;
    public Material materialBody_Alpha;
    public Material materialFace;
    public Material materialFace_Alpha;
    public Material materialHair;
    public Material materialHair_Alpha;
    public Material materialShoes;
    public Material materialShoes_Alpha;
    public Material materialHelm;
    public Material materialHelm_Alpha;
    public Material materialGlasses;
    public Material materialGlasses_Alpha;
    public Material materialBike;
    public Material materialBike_Alpha;

    private Renderer[] bodyRenderers;
    private Renderer[] hairRenderers;
    private Renderer[] shoesRenderers;
    private Renderer[] helmRenderers;
    private Renderer[] glassesRenderers;
    private Renderer[] bikeRenderers;

    private float wheelAngle;

    private RouteTrainingController trainingController;

    /// <summary>
    /// float.MinValue is a sentinel meaning no pause trigger is pending.
    /// </summary>
    private float randomGap = float.MinValue;

    private int last_anim_diff;
    /// <summary>
    /// Together with last_anim_mode and last_anim_diff, this limits how often LateUpdate sends
    /// difficulty changes to the animator.
    /// </summary>
    private System.DateTime last_anim_change = System.DateTime.MinValue;
    private int last_anim_mode = 1;
    private bool last_training_paused = false;
    private bool last_ride_stopped = false;

    public IRouteRider Rider { get; set; }

    public float Lane { get; set; }
    /// <summary>
    /// Values above 0.1 force the hard animation and tilt the model in UpdateRiderTransform.
    /// </summary>
    public float LaneChangeVector { get; set; }
    public float LaneWidth { get; set; }

    public float LaneCamera { get; set; }

    private bool renderersDisabled;
    private float lastTitleAlpha;
    private float lastRiderAplha = 1;

    /// <summary>
    /// Male models carry face and body as two material slots on the body renderer; female models
    /// use one body material plus separate hair renderers.
    /// </summary>
    private Sex FinalUserSexToUse => IsGhostRider ? Sex.Male : Rider.Sex;

    void Start()
    {
        trainingController = FindObjectOfType<RouteTrainingController>();

        bikeTransform = transform.Find("bike");

        riderAnimator = this.GetComponent<Animator>();
        riderAnimator.SetFloat("cadence", 0);
        riderAnimator.SetFloat("speed", 0);
        riderAnimator.SetInteger("difficulity_mode", 0);
        riderAnimator.SetInteger("hand_mode", 1);

        // Body, helm, shoes and hair each have 4 LODs. The bike has 7 entries: lod0 to lod3, then
        // three skin renderers in slots 4 to 6.
        bodyRenderers = new Renderer[4];
        helmRenderers = new Renderer[4];
        shoesRenderers = new Renderer[4];
        glassesRenderers = new Renderer[2];
        bikeRenderers = new Renderer[7];
        hairRenderers = new Renderer[4];

        for (int i = 0; i < 4; ++i)
        {
            bodyRenderers[i] = transform.Find("body_lod" + i).gameObject.GetComponent<Renderer>();
            shoesRenderers[i] = transform.Find("shoes_lod" + i).gameObject.GetComponent<Renderer>();
            helmRenderers[i] = transform.Find("helm_lod" + i).gameObject.GetComponent<Renderer>();
            bikeRenderers[i] = transform.Find("bike/lod" + i).gameObject.GetComponent<Renderer>();
            // Hair is optional, so a missing hair_lod child leaves its slot null. A missing body,
            // shoes, helm or bike child throws here instead.
            var hairTransform = transform.Find("hair_lod" + i);
            if (hairTransform != null)
            {
                hairRenderers[i] = hairTransform.gameObject.GetComponent<Renderer>();
            }

        }

        glassesRenderers[0] = transform.Find("glasses_lod12").gameObject.GetComponent<Renderer>();
        glassesRenderers[1] = transform.Find("glasses_lod0").gameObject.GetComponent<Renderer>();

        bikeRenderers[4] = transform.Find("bike/lod0-skin").gameObject.GetComponent<Renderer>();
        bikeRenderers[5] = transform.Find("bike/lod1-skin").gameObject.GetComponent<Renderer>();
        bikeRenderers[6] = transform.Find("bike/lod2-skin").gameObject.GetComponent<Renderer>();
    }

    /// <summary>
    /// With a second material, slot 0 gets the first and slot 1 the second. LateUpdate and
    /// SetupTransparency rely on this layout when they index materials[0] and materials[1].
    /// </summary>
    private void SetUpMaterials(Renderer[] renderers, Material matToSet, Material matToSet2 = null)
    {
        foreach (var renderer in renderers)
        {
            if (matToSet2 != null)
            {
                renderer.materials = new Material[] { matToSet, matToSet2 };
            }
            else
            {
                renderer.material = matToSet;
            }
        }
    }

    /// <summary>
    /// Uses Renderer.material, which gives each renderer its own material instance, so one rider's
    /// fade does not change other riders sharing the asset.
    /// </summary>
    void SetMaterialAplha(Renderer[] renderers, float alpha)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            Color color = renderers[i].material.color;
            color.a = alpha;
            renderers[i].material.color = color;
        }
    }

    /// <summary>
    /// Combines two fades and keeps the lower one. The frame fade runs over 20 frames past the
    /// route's visibility frame; with visibility 100 and a lead of 110 frames, alpha is 0.5. The
    /// distance fade runs over the last 10 units before ModelRenderingDistance; at 95 units the cap
    /// is 0.5.
    /// </summary>
    void SetupTransparency(float riderFrame, float riderDistance, out float alpha)
    {
        float myFrame = trainingController.CameraFrame;
        float bikeFrameVisibility = trainingController.Route.GetVisibilityForFrame(myFrame);
        float distanceDiff = riderFrame - myFrame;

        alpha = 1;
        if (distanceDiff > bikeFrameVisibility && distanceDiff < bikeFrameVisibility + 20)
        {
            alpha = Mathf.Lerp(1, 0, (distanceDiff - bikeFrameVisibility) / 20);
        }
        else if (distanceDiff > bikeFrameVisibility + 20)
        {
            alpha = 0;
        }

        float minAlpha = 1;
        if (ModelRenderingDistance - riderDistance < 10)
        {
            minAlpha = Mathf.Lerp(0, 1, (ModelRenderingDistance - riderDistance) / 10);
        }
        alpha = Mathf.Min(alpha, minAlpha);

        // For riders more than 60 frames ahead, alpha changes by at most Time.deltaTime per frame,
        // so a full fade takes about one second instead of popping.
        if (distanceDiff > 60 && Math.Abs(lastRiderAplha - alpha) > Time.deltaTime)
        {
            if (alpha > lastRiderAplha)
                alpha = lastRiderAplha + Time.deltaTime;
            else
                alpha = lastRiderAplha - Time.deltaTime;
        }
        lastRiderAplha = alpha;

        // Opaque and alpha materials are swapped only when alpha crosses below or back to 1, not
        // every frame.
        bool shdrSwitch = (alpha < 1);
        if (alphaShaders != shdrSwitch)
        {
            if (shdrSwitch)
            {
                if (FinalUserSexToUse == Sex.Female)
                {
                    SetUpMaterials(bodyRenderers, materialBody_Alpha);
                    SetUpMaterials(hairRenderers, materialHair_Alpha);
                }
                else
                {
                    SetUpMaterials(bodyRenderers, materialFace_Alpha, materialBody_Alpha);
                }
                SetUpMaterials(helmRenderers, materialHelm_Alpha);
                SetUpMaterials(shoesRenderers, materialShoes_Alpha);
                SetUpMaterials(bikeRenderers, materialBike_Alpha);
                SetUpMaterials(glassesRenderers, materialGlasses_Alpha);
            }
            else
            {
                if (FinalUserSexToUse == Sex.Female)
                {
                    SetUpMaterials(bodyRenderers, materialBody);
                    SetUpMaterials(hairRenderers, materialHair);
                }
                else
                {
                    SetUpMaterials(bodyRenderers, materialFace, materialBody);
                }
                SetUpMaterials(helmRenderers, materialHelm);
                SetUpMaterials(shoesRenderers, materialShoes);
                SetUpMaterials(bikeRenderers, materialBike);
                SetUpMaterials(glassesRenderers, materialGlasses);
            }
        }

        // At alpha 1 the opaque materials are in place, so no opacity needs writing. The male body
        // sets _Opacity on slot 1 and the colour alpha on slot 0.
        if (alpha < 1)
        {
            if (FinalUserSexToUse == Sex.Female)
            {
                foreach (var renderer in bodyRenderers)
                {
                    renderer.material.SetFloat("_Opacity", alpha);
                }
                SetMaterialAplha(hairRenderers, alpha);
            }
            else
            {
                foreach (var renderer in bodyRenderers)
                {
                    renderer.materials[1].SetFloat("_Opacity", alpha);
                    Color color = renderer.materials[0].color;
                    color.a = alpha;
                    renderer.materials[0].color = color;
                }
            }

            SetMaterialAplha(shoesRenderers, alpha);
            SetMaterialAplha(bikeRenderers, alpha);
            SetMaterialAplha(helmRenderers, alpha);
            SetMaterialAplha(glassesRenderers, alpha);
        }

        alphaShaders = (alpha < 1);
    }

    void OnDestroy()
    {
        Destroy(nameGameObject);
        Destroy(ftpGameObject);
    }

    /// <summary>
    /// Setting the last modes to -1 makes the next check push fresh animator values. Setting
    /// last_training_paused to the opposite of the current state makes the first LateUpdate treat
    /// it as a transition, firing training_resume or arming the random pause. On the first enable
    /// Unity runs OnEnable before Start, so riderAnimator is still null and the Play calls are
    /// skipped.
    /// </summary>
    private void OnEnable()
    {
        last_anim_mode = -1;
        last_anim_diff = -1;
        last_training_paused = !IsPaused;

        if (riderAnimator != null && !IsPaused)
        {
            riderAnimator.Play("Baked_pedaling_easy_1", -1, 0.0f);
        }
        if (riderAnimator != null && IsPaused)
        {
            riderAnimator.Play("Baked_pedaling_stop_pose", -1, 0.0f);
        }
    }

    void LateUpdate()
    {
        if (Rider == null || Rider.Route == null) return;

        foreach (var renderer in bodyRenderers)
        {
            // The tint slot follows the SetUpMaterials layout: slot 0 for female, slot 1 for male.
            renderer.materials[FinalUserSexToUse == Sex.Female ? 0 : 1].SetColor("_ColorTint", Rider.Color);
        }

        float myFrame = trainingController.CameraFrame;
        float myDistance = Rider.Route.GetDistanceForFrame(myFrame);

        float frame = Rider.Route.GetFrameForDistance(Rider.RouteDistance);
        // The rotation frame is 5 distance units ahead, which gives the model its heading along
        // the route.
        float rotationFrame = Rider.Route.GetFrameForDistance(Rider.RouteDistance + 5);
        UpdateRiderTransform(frame, rotationFrame);

        float distance = ((Camera.main.transform.position - transform.position).magnitude / Rider.Route.scale);
        // Distance from the camera to the camera position at the visibility horizon, used by
        // UpdateTitle to extend label visibility beyond the model range.
        float cameraDistance = ((Camera.main.transform.position - Rider.Route.GetCameraPosition(myFrame + Rider.Route.GetVisibilityForFrame(myFrame))).magnitude / Rider.Route.scale);

        // Hidden when more than 20 units behind the camera's route distance or farther than
        // ModelRenderingDistance. The LODGroup and all child renderers are toggled only when this
        // state changes.
        bool newDisabled = Rider.RouteDistance < myDistance - 20 || distance > ModelRenderingDistance;
        if (renderersDisabled != newDisabled)
        {
            renderersDisabled = !renderersDisabled;
            GetComponent<LODGroup>().enabled = !renderersDisabled;
            var renderers = GetComponentsInChildren<Renderer>();
            foreach (var r in renderers)
                r.enabled = !renderersDisabled;
        }

        float alpha = 0f;
        if (!renderersDisabled)
        {
            SetupTransparency(frame, distance, out alpha);
        }

        UpdateTitle(distance, cameraDistance);

        bool power_valid;
        float cadence = (float)Rider.GetCurrentValue(SampleType.Cadence, out power_valid);
        // Invalid readings fall back to cadence 60 and power 0.
        if (!power_valid) cadence = 60;

        float power = (float)Rider.GetCurrentValue(SampleType.Power, out power_valid);
        if (!power_valid) power = 0;

        float ftp_aprox = 0;
        // Percentage of FTP. For example, power 300 with FTP 250 gives 120. It stays 0 when FTP is
        // 0, which avoids a division by zero.
        if (Rider.FTP != 0)
        {
            ftp_aprox = power / Rider.FTP * 100;
        }

        if (Rider.IsAtFinish)
        {
            if (!winTrigged)
            {
                // The win animation plays only when exactly one real rider is at the finish.
                if (trainingController.RealRiders.Count(x => x.Value.IsAtFinish) == 1)
                {
                    riderAnimator.SetTrigger("win");
                }
                finishedTime = System.DateTime.UtcNow;
            }

            // Finished
            float finishTime = (float)System.DateTime.UtcNow.Subtract(finishedTime).TotalSeconds;

            // f ramps from 0 to 1 over 3 seconds, winding speed and cadence down. At 1.5 s with
            // speed 8, the speed parameter is 4.
            float f = finishTime / 3;
            f = Mathf.Clamp01(f);
            riderAnimator.SetFloat("speed", Math.Max((1 * (1 - f)), (Rider.Speed * (1 - f))));
            riderAnimator.SetFloat("cadence", Math.Max((1 * (1 - f)), (cadence * (1 - f))));

            // Little animation after finish
            frame += finishTime * trainingController.Route.VideoFps;
            rotationFrame = frame + 10;
            UpdateRiderTransform(frame, rotationFrame);

            winTrigged = true;
        }
        else
        {
            if (winTrigged)
            {
                winTrigged = false;
            }

            bool paused = IsPaused;
            if (!paused)
            {
                // Speed / 3 is taken as wheel revolutions per second; speed 6 gives 720 degrees
                // per second. The modulo keeps the angle within one turn.
                wheelAngle -= Time.deltaTime * Rider.Speed / 3 * 360;
                wheelAngle = wheelAngle % 360;
                var wheelRotation
                = Quaternion.Euler(wheelAngle, 0.0f, 90);

                wheel_front.localRotation = wheelRotation;
                wheel_rear.localRotation = wheelRotation;

                riderAnimator.SetFloat("speed", Rider.Speed);
                riderAnimator.SetFloat("cadence", Math.Max(50, cadence));
                if (last_training_paused)
                {
                    riderAnimator.SetTrigger("training_resume");
                }

                // ride_stop fires once on the frame speed reaches 0. A restart above speed 2
                // forces the easy pedalling clip from its start.
                if (!last_ride_stopped && Rider.Speed == 0)
                {
                    riderAnimator.SetTrigger("ride_stop");
                }

                if (last_ride_stopped && Rider.Speed > 2)
                {
                    riderAnimator.Update(1);
                    riderAnimator.Play("Baked_pedaling_easy_1", -1, 0.0f);
                }
                last_ride_stopped = Rider.Speed == 0;

                TimeSpan last_change_diff = DateTime.UtcNow.Subtract(last_anim_change);

                // last_anim_change moves only when a mode actually changes, so after 2 quiet
                // seconds this check runs every frame.
                if (last_change_diff.TotalSeconds > 2)
                {
                    int anim_mode = 1; // lower head
                    int diff_mode = 0; // simple animation

                    float slope = Rider.Route.GetSlope(Rider.RouteDistance);
                    // Slopes above 5 use lower thresholds. On flat ground, 130% FTP at cadence 90
                    // gives medium (1), while 130% at cadence 70 gives hard (2).
                    if (slope > 5)
                    {
                        if (ftp_aprox > 100 && cadence < 80)
                        {
                            diff_mode = 2;
                        }
                        else if (ftp_aprox > 120)
                        {
                            diff_mode = 2;
                        }
                        else if (ftp_aprox > 100)
                        {
                            diff_mode = 1;
                        }
                    }
                    else
                    {
                        if (ftp_aprox > 120 && cadence < 80)
                        {
                            diff_mode = 2;
                        }
                        else if (ftp_aprox > 150)
                        {
                            diff_mode = 2;
                        }
                        else if (ftp_aprox > 100)
                        {
                            diff_mode = 1;
                        }
                    }

                    if (LaneChangeVector > 0.1f)
                    {
                        diff_mode = 2; // hard mode for lane change
                    }

                    if (anim_mode != last_anim_mode || diff_mode != last_anim_diff)
                    {
                        last_anim_diff = diff_mode;
                        last_anim_mode = anim_mode;
                        riderAnimator.SetInteger("difficulity_mode", diff_mode);
                        riderAnimator.SetInteger("hand_mode", anim_mode);
                        riderAnimator.SetTrigger("padalling_changed");

                        last_anim_change = System.DateTime.UtcNow;
                    }
                }
                // Clears a pause trigger left over from a pause that ended before the animator
                // consumed it.
                riderAnimator.ResetTrigger("training_pause");
            }
            else
            {
                riderAnimator.SetFloat("speed", 0);
                riderAnimator.SetFloat("cadence", 0);
                // On entering pause, waits a random 0 to 2 seconds before firing training_pause
                // once. Subtracting deltaTime from float.MinValue leaves it unchanged at float
                // precision, so the sentinel survives the countdown.
                if (!last_training_paused)
                {
                    randomGap = UnityEngine.Random.Range(0f, 2f);
                }

                randomGap -= Time.deltaTime;
                if (randomGap <= 0 && randomGap != float.MinValue)
                {
                    riderAnimator.SetFloat("randomizer", UnityEngine.Random.Range(0.6f, 1.4f));
                    riderAnimator.SetTrigger("training_pause");
                    randomGap = float.MinValue;

                }
                // Drops stale running-state triggers so they do not fire during the pause.
                riderAnimator.ResetTrigger("ride_stop");
                riderAnimator.ResetTrigger("training_resume");
            }
            last_training_paused = paused;
        }
    }

    private void UpdateRiderTransform(float framePosition, float frameRotation)
    {
        Quaternion cameraRotation = Rider.Route.GetCameraRotation(framePosition);

        // Shifts the model sideways by its lane relative to the centre (Lane + LaneCamera - 0.5 in
        // lane widths) and down by 99% of the route's Y offset, in the camera's frame. Lane 0.5
        // with LaneCamera 0 gives no sideways shift.
        Vector3 offset = cameraRotation * (
            Vector3.left * Rider.Route.scale * LaneWidth * (Lane + LaneCamera - 0.5f) - // move to local distance from center
            Vector3.up * Rider.Route.routeYOffset * 0.99f                               // move down
        );

        Rider.Route.SetCameraTransformForRider(
            framePosition,
            frameRotation,
            transform,
            offset,
            Quaternion.Euler(LaneChangeVector * 2, -95, 0));

        transform.localScale = Vector3.one * Rider.Route.scale;
    }

    /// <summary>
    /// With no rider this reports not paused. Network riders are paused unless their status is
    /// Running; other riders are paused when their training is not running.
    /// </summary>
    protected bool IsPaused
    {
        get
        {
            if (Rider == null)
                return false;

            if (Rider is RouteNetRider)
            {
                RouteNetRider netRider = Rider as RouteNetRider;
                return !(netRider.Status == RiderStatus.Running);
            }

            return !Rider.Training.IsRunning;
        }
    }

    /// <summary>
    /// Creates the name and FTP label objects lazily on first call as children of this transform.
    /// The avatar image is shown only if the download returns a texture.
    /// </summary>
    void UpdateTitle(float distance, float visibilityFrameDist)
    {
        if (nameGameObject == null && namePrefab != null)
        {
            nameGameObject = Instantiate(namePrefab, transform);

            var nameTransform = nameGameObject.transform.Find("Text");
            Text nameLabel = nameTransform.GetComponent<Text>();
            nameLabel.text = Rider.Name;

            var backgroundTransform = nameGameObject.transform.Find("BackgroundImage");
            Image nameBackground = backgroundTransform.GetComponent<Image>();
            nameBackground.color = Rider.Color;

            var avatarImageTransform = backgroundTransform.Find("AvatarImage");
            Image avatarImage = avatarImageTransform.GetComponent<Image>();
            StartCoroutine(DownloadManager.LoadAvatarCoroutine(Rider.AvatarURL,
                (texture, error) =>
                {
                    if (texture)
                    {
                        avatarImageTransform.gameObject.SetActive(true);
                        avatarImage.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0));
                    }
                    else
                    {
                        avatarImageTransform.gameObject.SetActive(false);
                    }
                }, 1));
        }

        if (ftpGameObject == null && ftpPrefab != null)
        {
            ftpGameObject = Instantiate(ftpPrefab, transform);
            var ftpLabelTransform = ftpGameObject.transform.Find("FtpLabel");
            ftpLabel = ftpLabelTransform.GetComponent<Text>();
            ftpLabelOutline = ftpLabelTransform.GetComponent<Outline>();
            var ftpValueTransform = ftpGameObject.transform.Find("FtpValue");
            ftpValue = ftpValueTransform.GetComponent<Text>();
            ftpValueOutline = ftpValueTransform.GetComponent<Outline>();
            var ftpProgressBackgroundTransform = ftpGameObject.transform.Find("FtpProgressBackground");
            var ftpProgressTransform = ftpProgressBackgroundTransform.Find("FtpProgress");
            ftpProgress = ftpProgressTransform.GetComponent<Image>();
        }

        float modelDistanceScale = Rider.Route.scale;
        float scale = 0.00375f * modelDistanceScale * titleScale;

        float finalVisibilityMax = Math.Max(ModelRenderingDistance, visibilityFrameDist);

        // The weight grows with distance, so a label's size on screen shrinks more slowly than the
        // model's. Up to 10 units it is 0.1 × distance (5 units gives 0.5). Beyond
        // NameVisibleDistance it is 0.
        float dist_weight;
        if (distance < 10)
        {
            dist_weight = 0.1f * distance;
        }
        else if (distance < ModelRenderingDistance)
        {
            dist_weight = 0.1f * distance * VTMath.Lerp(10, 1, ModelRenderingDistance, 0.5f, distance);
        }
        else if (distance < NameVisibleDistance)
        {
            dist_weight = 0.1f * distance * VTMath.Lerp(ModelRenderingDistance, 0.5f, NameVisibleDistance, 0.1f, distance);
        }
        else
        {
            dist_weight = 0;
        }

        float alphaWeight = 1;
        // Fades the label over the last 10 units before the larger of the model range and the
        // horizon distance. With a limit of 100, distance 95 gives 0.5.
        if (distance > finalVisibilityMax - 10 && distance < finalVisibilityMax)
        {
            alphaWeight = Mathf.Lerp(0, 1, (finalVisibilityMax - distance) / 10);
        }
        else if (alphaWeight < 1)
        {
            alphaWeight = 0;
        }
        else if (distance > finalVisibilityMax)
        {
            alphaWeight = 0;
        }

        float alphaDiff = Math.Abs(alphaWeight - lastTitleAlpha);
        // Beyond 40 units, title alpha moves at most Time.deltaTime per frame.
        if (alphaDiff > Time.deltaTime && distance > 40)
        {
            if (alphaWeight > lastTitleAlpha)
                alphaWeight = lastTitleAlpha + Time.deltaTime;
            else
                alphaWeight = lastTitleAlpha - Time.deltaTime;
        }

        Vector3 titleLocalScale = new Vector3(scale * dist_weight, scale * dist_weight, 1);
        Quaternion cameraRotation = Camera.main.transform.rotation;

        bool power_valid;
        float power = (float)Rider.GetCurrentValue(SampleType.Power, out power_valid);
        // FTP is shown only with valid power, a positive FTP, within FtpVisibleDistance, and at
        // full label alpha.
        bool ftpVisible = power_valid && Rider.FTP > 0 && distance < FtpVisibleDistance && alphaWeight >= 1;
        float szMascal = 1.9f * modelDistanceScale;

        float szFtp = szMascal * 0.18f * titleScale * dist_weight;
        float heighFtp = szFtp * 0.441176471f;

        // 1 up to 90 units, falling to 0 at ModelRenderingDistance; 95 units gives 0.5. This
        // lowers the labels from above the model's height toward the model as it fades.
        float normalDistance = 1f;
        if (distance > 90 && distance < ModelRenderingDistance)
        {
            normalDistance = Mathf.Lerp(0, 1, (ModelRenderingDistance - distance) / (10));
        }
        else if (distance > ModelRenderingDistance)
        {
            normalDistance = 0;
        }

        float cadenceOffset = Mathf.Lerp(0.5f * szFtp, szMascal + 0.5f * szFtp, normalDistance);
        if (ftpVisible)
        {
            // Raises the name by the FTP label's height so the two do not overlap.
            cadenceOffset += heighFtp;
        }
        float powerOffset = Mathf.Lerp(0.3f * heighFtp, szMascal + 0.3f * heighFtp, normalDistance);

        if (nameGameObject != null)
        {
            nameGameObject.GetComponent<Canvas>().enabled = showTitle;
            if (showTitle)
            {
                RectTransform nameLabelRect = nameGameObject.GetComponent<RectTransform>();
                // Near riders keep a centred pivot. Far riders move the pivot to 18 units in from
                // the left edge.
                float pivotCorrection = 18 / nameLabelRect.GetWidth();
                nameLabelRect.pivot = new Vector2(Mathf.Lerp(pivotCorrection, 0.5f, normalDistance), 0.5f);

                // Colours are rewritten only when alpha changed. The root graphic stays black at
                // half the label alpha.
                if (lastTitleAlpha != alphaWeight)
                {
                    var texts = nameGameObject.GetComponentsInChildren<Graphic>();
                    foreach (var text in texts)
                    {
                        if (text.gameObject == nameGameObject)
                        {
                            text.color = new Color(0, 0, 0, 0.5f * alphaWeight);
                        }
                        else
                        {
                            Color color = text.color;
                            color.a = alphaWeight;
                            text.color = color;
                        }
                    }
                    lastTitleAlpha = alphaWeight;
                }
            }

            nameGameObject.transform.localScale = titleLocalScale;
            nameGameObject.transform.position = transform.position + cameraRotation * Vector3.up * cadenceOffset;
            nameGameObject.transform.rotation = cameraRotation;
        }

        if (ftpGameObject != null)
        {
            ftpGameObject.GetComponent<Canvas>().enabled = showTitle && ftpVisible;
            ftpGameObject.transform.localScale = titleLocalScale;
            ftpGameObject.transform.position = transform.position + cameraRotation * Vector3.up * powerOffset;
            ftpGameObject.transform.rotation = cameraRotation;

            if (showTitle && ftpVisible)
            {
                // Maps 50% to 150% of FTP onto 0 to 1; with FTP 200 and power 250 the progress is
                // 0.75. The label colour is sampled from the progress sprite at that point.
                float progress = Mathf.InverseLerp(0.5f * Rider.FTP, 1.5f * Rider.FTP, power);
                progress = Mathf.Clamp(progress, 0, 1);
                float displayedValue = 100 * (power / Rider.FTP);

                Color c = ftpProgress.sprite.texture.GetPixelBilinear(progress, 0.5f); ;
                ftpLabel.color = c;
                ftpProgress.fillAmount = progress;

                ftpValue.color = c;
                ftpValue.text = Mathf.Round(displayedValue).ToString();

                // Outlines are black below 0.8 progress and white from 0.8 upward.
                int val = progress < 0.8f ? 0 : 1;
                Color c2 = new Color(val, val, val);
                ftpValueOutline.effectColor = c2;
                ftpLabelOutline.effectColor = c2;
            }
        }
    }

    /// <summary>
    /// Returns 0 beyond FtpVisibleDistance. Otherwise it drops 1 unit for body length and divides
    /// by 1.5 times the speed difference clamped to 2..20. A gap of 2 with a speed difference of 1
    /// gives 1 - 1/3 ≈ 0.67; a gap of 4 gives 0.
    /// </summary>
    public float GetCollisionParameter(RouteRiderController other)
    {
        float distance = Mathf.Abs(Rider.RouteDistance - other.Rider.RouteDistance);
        if (distance > FtpVisibleDistance)
            return 0;

        distance = Mathf.Max(distance - 1, 0); // do not calculate body widths in
        float avgSpeed = Mathf.Abs(Rider.Speed - other.Rider.Speed);
        avgSpeed = Mathf.Clamp(avgSpeed, 2, 20);
        return 1 - Mathf.Min(distance / (1.5f * avgSpeed), 1);
    }
}
