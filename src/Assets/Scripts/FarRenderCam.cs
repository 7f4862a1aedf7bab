/*
 * Renders the distant scene with a hidden extra camera into a 256 by 256 texture and shows it on
 * this object's plane just inside the main camera's far clip plane, filling the view beyond it.
 * The main camera has to call OnMainCamPosCalculated after it moves; status then goes 0 off, 1
 * armed, 2 shown. While status is not 0, OnRenderObject renders the extra camera from the main
 * camera's pose. Once the far clip reaches EnableWhenBelowDist, everything switches back off.
 */
using UnityEngine;

/*\
 * FarRenderCam
\*/
public class FarRenderCam : MonoBehaviour {

    // Instance variables - Inspector
    public CameraClearFlags ClearFlag = CameraClearFlags.Skybox;
    public LayerMask CullingMask;
    public FilterMode TexFilterMode = FilterMode.Bilinear;
    public float ThisCamClipPlaneNear = 10;
    public float ThisCamClipPlaneFar = 50000;
    public float EnableWhenBelowDist = 30000.0f;    // by Main Cam FarClip
	[Space(5)]
	public GameObject[] FarObjectsToEnable;
    private Camera mainCamera, farCamera;
    private RenderTexture farRenderTex;
    private Renderer destPlane;
    private int status;

    // Setup    (venerable Awake)
    void Start()
    {
        // Main
        mainCamera = GetComponentInParent<Camera>();
        // Dest
        destPlane = GetComponent<Renderer>();
        // Far Camera
        GameObject farCamObject = new GameObject("FarCamera", typeof(Camera)); // Cam is separate and mercilessly checked against a parent's Cam :)
        farCamObject.hideFlags = HideFlags.HideAndDontSave;
        Camera cam = farCamObject.GetComponent<Camera>();
        // Disabled so it renders only through the explicit Render call in OnRenderObject.
        cam.enabled = false;
        cam.orthographic = false;
        cam.clearFlags = ClearFlag;
        cam.cullingMask = CullingMask.value;
        cam.nearClipPlane = ThisCamClipPlaneNear;
        cam.farClipPlane = ThisCamClipPlaneFar;
        cam.fieldOfView = mainCamera.fieldOfView;
        cam.aspect = mainCamera.aspect;
        // 256 by 256 with a 16-bit depth buffer; the filter mode comes from TexFilterMode.
        RenderTexture renderTexture = new RenderTexture(256, 256, 16);
        renderTexture.name = "FarCameraTex";
        renderTexture.hideFlags = HideFlags.DontSave;
        renderTexture.isPowerOfTwo = true;
        renderTexture.antiAliasing = 1;
        renderTexture.anisoLevel = 0;
        renderTexture.generateMips = false;
        renderTexture.filterMode = TexFilterMode;
        renderTexture.wrapMode = TextureWrapMode.Clamp;
        cam.targetTexture = renderTexture;
        farCamera = cam;
        farRenderTex = renderTexture;
        // Finalize
        destPlane.sharedMaterial.mainTexture = renderTexture;
        status = 0;
        destPlane.enabled = false;
    }
    void OnDestroy ()
    {
        if (farCamera != null) {
           // Both were created here with don't-save flags, so they are destroyed explicitly.
           DestroyImmediate(farCamera.gameObject);
            farCamera = null;
        }
        if (farRenderTex != null) {
            DestroyImmediate(farRenderTex);
            farRenderTex = null;
        }
    }

    // Messages
    void OnRenderObject ()
    {
        // called after the main camera finishes - camera becomes activated
        if (status == 0 || Useful.IsRenderingInTexture)
            return;
        // The flag keeps the far camera's own render, or any other texture render, from
        // re-entering this method.
        Useful.IsRenderingInTexture = true;
        farCamera.transform.position = mainCamera.transform.position;
        farCamera.transform.rotation = mainCamera.transform.rotation;
        farCamera.Render();
        Useful.IsRenderingInTexture = false;
    }

    // Collaborators
    void OnMainCamPosCalculated (Camera mainCam)
    {
        // called by the main camera after it is repositioned
        float mainClipPlaneFar = mainCam.farClipPlane;
        if (mainClipPlaneFar < EnableWhenBelowDist) {
            if (status != 2) {
                // Plane and far objects are enabled only on the second qualifying call; the first
                // sets status to 1, which already lets OnRenderObject fill the texture.
                if (status == 1) {
                    destPlane.enabled = true;
                    foreach (GameObject objInFar in FarObjectsToEnable) {
                        objInFar.SetActive(true);
                    }
                }
                status++;
            }
            // Adjust
            bool fovChanged;
            float newFieldOfView = mainCam.fieldOfView;
            if (farCamera.fieldOfView != newFieldOfView) {
                farCamera.fieldOfView = newFieldOfView;
                fovChanged = true;
            } else {
                fovChanged = false;
            }
            mainClipPlaneFar -= 100;                // just before main cam's clip plane
            Transform tDestPlane = destPlane.transform;
            // Repositioned and rescaled only when the depth or the FOV changed.
            if (tDestPlane.localPosition.z != mainClipPlaneFar || fovChanged) {
                Useful.ChangeTransformLocalPos(tDestPlane, Useful.ElemName.Z, mainClipPlaneFar);
                // The plane fills the frustum at its depth: a far clip of 1000 puts it at 900, and
                // with FOV 60 its height is 2 × 900 × tan 30° ≈ 1039 and, at aspect 16:9, its
                // width ≈ 1848.
                float newHigh = 2.0f * mainClipPlaneFar * Mathf.Tan(newFieldOfView * 0.5f * Mathf.Deg2Rad);
                float newWide = mainCam.aspect * newHigh;
                Useful.ChangeTransformLocalScale(tDestPlane, Useful.ElemName.XY, newWide, newHigh);
            }
        } else if (status != 0) {       // above threshold, deactivate
            // Status 0 also stops OnRenderObject from rendering the far camera.
            status = 0;
            destPlane.enabled = false;
            foreach (GameObject objInFar in FarObjectsToEnable) {
                objInFar.SetActive(false);
            }
        }
    }
}
