using System;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A HUD panel that lays itself out for phones and follows the global UI scaling.
/// </summary>
public class PhoneSizeScalingScript : MonoBehaviourWithLog, IGlobalScalingUIScript
{
    protected bool phoneSize;

    protected virtual void Start()
    {
        if (UIUtils.IsPhone)
            SetPhoneSize();
    }

    public virtual void SetPhoneSize()
    {
        phoneSize = true;
    }

    public void SetGlobalUIScale(float scale)
    {
        transform.localScale = new Vector3(scale, scale, 1f);
    }
}

/// <summary>
/// A dialog over part of the screen, the ride going on behind it.
/// </summary>
public class PartiallyModalDialogScript : MonoBehaviourWithLog
{
    public Text message;

    public void Show(string text = null)
    {
        if (message != null && text != null)
            message.text = text;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}

// Keyboard shortcuts of the ride; the menu turns them off while text is typed.
public class KeyboardShortcutsController : MonoBehaviourWithLog
{
}

[Serializable]
public class Result
{
    public Text userRank;
    public Text userName;
    public Text userTime;
    public Text userTimeDifference;
    public Image avatarBackground;
    public Image userAvatar;
    public Image background;
}

[Serializable]
public class CurrentValuesPanel
{
    public Text trainingTime;
    public Text power;
    public Text powerZone;
    public Text FTP;
    public Text heartRate;
    public Text heartRateZone;
    public Text cadence;
    public Text speed;
    public Text unitsKmph;
    public Text unitsMph;
    public Image pwrIcon;
    public Image ftpIcon;
    public Image hrIcon;
    public Image cadenceIcon;
    public Canvas trainingTimeBackground;
    public Canvas heartRatePanel;
    public Canvas cadencePanel;
}

[Serializable]
public class OnSplitPanel
{
    public Canvas panel;
    public Text splitName;
    public Text userName;
    public Text userSplitTime;
    public Text userRank;
}

[Serializable]
public class ApproachingSplitPanel
{
    public Canvas panel;
    public Text splitName;
    public Text splitDistance;
    public Text splitDistanceUnits;
    public Text distanceToSplit;
    public Text distanceToSplitUnits;
    public Slider progress;
}
