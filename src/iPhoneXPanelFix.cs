/*
 * Fits the attached RectTransform to full width and to the screen safe area vertically; a static
 * check matches the device model against a fixed list.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class iPhoneXPanelFix : MonoBehaviour {

    void Start () {
        RectTransform m_RectTransform = GetComponent<RectTransform>();

        Vector2 anchorMin = new Vector2(0.042666666f, 0.04187192f);
        Vector2 anchorMax = new Vector2(0.9573333f, 0.9458128f);

        var safeArea = Screen.safeArea;
        // E.g. a height of 2436 with a safe area from 102 to 2392 gives anchors of about 0.042 and
        // 0.982.
        anchorMin.y = safeArea.yMin / Screen.height;
        anchorMax.y = Screen.safeArea.yMax / Screen.height;

        //Width
        anchorMin.x = 0f;
        anchorMax.x = 1f;

        m_RectTransform.anchorMin = anchorMin;
        m_RectTransform.anchorMax = anchorMax;
    }


    private static string[] hardcodedDevices = new string[] { "iPhone10,3", "iPhone10,6", "iPhone11,2", "iPhone11,4", "iPhone11,6", "iPhone11,8" };

    public static bool isIphoneX()
    {
        return System.Array.IndexOf(hardcodedDevices, SystemInfo.deviceModel) >= 0;
    }
}
