/*
 * Drives an XY touch pad. While the pointer or a touch is held, Update turns its position into x
 * and y fractions of the rect and uses them in three ways: it moves a material's shader vector,
 * sets the material's colour, and sends clamped values to the ViewController's sound engine. The
 * dot and crosshair lines are hidden at the start of every frame and shown again only when the
 * point is inside the rect. Releasing fades the shader float back and turns off XY on the sound
 * engine.
 */
using DG.Tweening;
using launchpadunity.Assets.Scripts.View;
using UnityEngine;
using UnityEngine.UI;
using FlurrySDK;

public class XYTouchZone : MonoBehaviour
{
    public GameObject dot;
    public GameObject verticalLine;
    public GameObject horizontalLine;
    public GameObject viewContorllerGO;
    public Material matVFX;
    public float vfxAmpX, vfxAmpY, vfxOffsetX, vfxOffsetY;
    Color matColor;
    ViewController viewController;
    RectTransform rectTransform;
    float x;
    float y;

    void OnEnable()
    {
        Flurry.LogEvent("launchpad. XY opened");
    }

    void Start()
    {
        viewController = viewContorllerGO.GetComponent<ViewController>();
        rectTransform = GetComponent<RectTransform>();

        // With this set, touches also come through the mouse API, so GetMouseButton(0) and
        // mousePosition cover both.
        Input.simulateMouseWithTouches = true;

        matVFX.SetFloat("Vector1_D78ABDAC", 0f);
        matColor = new Color(255f, 0f, 74f);
    }

    void Update()
    {
        dot.SetActive(false);
        verticalLine.SetActive(false);
        horizontalLine.SetActive(false);
        if (Input.GetMouseButton(0))
        {
            Vector2 touchPosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, Input.mousePosition, Camera.main, out touchPosition);
            // The local point is measured from the rect's pivot, so x and y run from 0 to 1 across
            // the rect only when the pivot is at the lower-left corner.
            x = touchPosition.x / rectTransform.rect.width; y = touchPosition.y / rectTransform.rect.height;

            matVFX.DOFloat(1f, "Vector1_D78ABDAC", 1f);
            Debug.Log("vfx alpha " + matVFX.GetFloat("Vector1_D78ABDAC").ToString());
            matVFX.SetVector("Vector2_DAB6617B", new Vector2(vfxAmpX * x + vfxOffsetX, vfxAmpY * y + vfxOffsetY));

            // Hue is (3x+y)/4 and saturation is (x+2y)/4; for example, x=0.5 and y=0 give hue
            // 0.375 and saturation 0.125, and the top-right corner gives hue 1 and saturation
            // 0.75.
            matColor = Color.HSVToRGB((3 * x + y) * 0.25f, (x + 2 * y) * 0.25f, 1f);

            matVFX.SetColor("Color_27DFB592", matColor);

            viewController.soundEngine.SetXYActive(true);
            // The sound engine still gets clamped values when the touch is outside the rect, but
            // the markers below stay hidden.
            viewController.soundEngine.SetXY(0, Mathf.Clamp(x, 0f, 1f), Mathf.Clamp(y, 0f, 1f));

            if (!(x < 0 || x > 1 || y < 0 || y > 1))
            {
                dot.SetActive(true);
                verticalLine.SetActive(true);
                horizontalLine.SetActive(true);
                Vector3 worldPos;
                RectTransformUtility.ScreenPointToWorldPointInRectangle(rectTransform, Input.mousePosition, Camera.main, out worldPos);
                dot.transform.position = worldPos;
                // The vertical line follows only x and the horizontal line follows only y, so each
                // keeps its other coordinate.
                verticalLine.transform.position = new Vector3(worldPos.x, verticalLine.transform.position.y, 0);
                horizontalLine.transform.position = new Vector3(horizontalLine.transform.position.x, worldPos.y, 0);
            }
        }
        else
        {
            matVFX.DOFloat(0f, "Vector1_D78ABDAC", 1f);
            viewController.soundEngine.SetXYActive(false);
        }


    }

}
