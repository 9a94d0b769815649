/*
 * Attaches a single Result value to a game object.
 */
using UnityEngine;
using UnityEngine.UI;
using AssetPackage;
using VTFW.Utils;



namespace Assets.Scripts.UI.Results
{
	public class ResultScript : MonoBehaviour
	{
        public Result result;
	}
}
