// Stand-in for AVPro Video's MediaPlayer component: the scripts only hold a reference to one; it plays nothing.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class MediaPlayer : MonoBehaviour
    {
    }
}
