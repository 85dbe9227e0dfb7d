/*
 * Captures, resizes, shows, keeps and exports booth photos through one static instance made on
 * demand. InitNewPhoto must come first for each photo: it makes the instance if needed, creates
 * the id in uuidForCurrentImage and clears both textures, so CaptureImages writes new ones.
 * ShowPhoto then wires the photo panel's keep and download actions to KeepPhoto and
 * DownloadCurrentPhoto. Both read that same id and those same textures. ResizeTexture makes the
 * half-size export copy and the small library thumbnail.
 */
using UnityEngine;
using System;


public class PhotoGenerator : MonoBehaviour {

    /// <summary>
    /// Set by InitNewPhoto and used both as the saved photo id and as the exported file name.
    /// </summary>
    public static string uuidForCurrentImage;

    /// <summary>
    /// Library cap by build type: the first three listed types allow 100, the next two allow 50,
    /// the last listed allows 40, and any other type allows 50.
    /// </summary>
    public static int MaxNumberOfPhotos() {
        switch (DeveloperSettings.Get().buildType) {
            case DeveloperSettings.BuildType.steam:
            case DeveloperSettings.BuildType.none:
            case DeveloperSettings.BuildType.egs:
                return 100;

            case DeveloperSettings.BuildType.xboxOne:
            case DeveloperSettings.BuildType.xboxSeries:
                return 50;

            case DeveloperSettings.BuildType.Switch:
                return 40;

            default:
                return 50;
        }
    }

    /// <summary>
    /// Only the first three listed build types take and save the larger export capture; every other
    /// type returns false.
    /// </summary>
    internal static bool DownloadablePhotosEnabled() {
        switch (DeveloperSettings.Get().buildType) {
            case DeveloperSettings.BuildType.steam:
            case DeveloperSettings.BuildType.none:
            case DeveloperSettings.BuildType.egs:
                return true;

            case DeveloperSettings.BuildType.Switch:
            case DeveloperSettings.BuildType.xboxOne:
            case DeveloperSettings.BuildType.xboxSeries:
                return false;
            default:
                return false;
        }
    }

    /// <summary>
    /// Exports the current export capture at half size, for example 1440x1600 down to 720x800, so
    /// downloadable must not be null.
    /// </summary>
    public void DownloadCurrentPhoto() {
        DownloadPhoto(uuidForCurrentImage, PhotoGenerator.ResizeTexture(instance.downloadable, ImageFilterMode.Average, 0.5f));
    }

    /// <summary>
    /// Writes uuid.png into a fixed folder on the user's desktop, creating the folder if needed,
    /// then opens that folder through a file URL. Backslashes become forward slashes so the path
    /// joins cleanly with / and the URL.
    /// </summary>
    public static void DownloadPhoto(string uuid, Texture2D texture) {
        string savePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop).Replace("\\", "/");
        savePath += "/OobletsPhotos";
        string filePath = savePath;
        filePath += "/" + uuid + ".png";

        if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(filePath))) {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));
        }
        byte[] bytes = texture.EncodeToPNG();
        System.IO.File.WriteAllBytes(filePath, bytes);
        Application.OpenURL("file://" + savePath);
    }

    /// <summary>
    /// With 100 photos kept and a cap of 100, the check blocks: the player is offered delete mode,
    /// and this photo is not saved on that path. Otherwise it saves the main texture, a half-size
    /// export copy or null, a 15% thumbnail (720x800 gives 108x120) and the id, then closes the
    /// shown photo.
    /// </summary>
    internal static void KeepPhoto() {
        string uuid = uuidForCurrentImage;
        // A missing library counts as zero photos.
        int currentPhotoCount = ManagerSingleton<InventoryManager>.I().photoLibrary?.Count ?? 0;
        if (currentPhotoCount >= MaxNumberOfPhotos()) {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1).Init(PhotoBooth.tooManyPhotosConfirmation.ToString(), 0, false);
            UI_ConfirmationDialog.instance.action += OpenDeleteMode;
            return;
        }
        Texture2D downloadableToSave = null;
        if (DownloadablePhotosEnabled()) {
            downloadableToSave = PhotoGenerator.ResizeTexture(instance.downloadable, ImageFilterMode.Average, 0.5f);
        }

        ManagerSingleton<InventoryManager>.I().SavePhoto(instance.main, downloadableToSave, PhotoGenerator.ResizeTexture(instance.main, ImageFilterMode.Average, 0.15f), uuid);
        UI_ShowPhoto.instance.BeginClose();
    }

    /// <summary>
    /// Opens the library in delete mode, where each photo submitted is deleted.
    /// </summary>
    static void OpenDeleteMode() {
        ManagerSingleton<UIManager>.I().GetPanel<UI_PhotoLibrary>().Init(true, PhotoBooth.deleteTooltip);
        UI_PhotoLibrary.instance.submitAction = (InventoryManager.PhotoLibraryPhoto photo) => {
            ManagerSingleton<InventoryManager>.I().DeletePhoto(photo);
        };
    }

    public enum ImageFilterMode {
        Nearest = 0,
        Bilinear = 1,
        Average = 2,
    }

    /// <summary>
    /// Builds a new RGBA32 texture scaled by pScale, rounding each side. Destination pixel i maps
    /// to column i % width and row i / width; with width 108, i 109 is column 1, row 1. It is
    /// sampled at that corner's matching spot in the source. Average mode, the only mode used in
    /// this code, sums a box one destination pixel wide around that spot, clamped to the source.
    /// </summary>
    public static Texture2D ResizeTexture(Texture2D pSource, ImageFilterMode pFilterMode, float pScale) {

        int i;

        //*** Get All the source pixels
        Color[] aSourceColor = pSource.GetPixels(0);
        Vector2 vSourceSize = new Vector2(pSource.width, pSource.height);

        //*** Calculate New Size
        float xWidth = Mathf.RoundToInt((float)pSource.width * pScale);
        float xHeight = Mathf.RoundToInt((float)pSource.height * pScale);

        //*** Make New
        Texture2D oNewTex = new Texture2D((int)xWidth, (int)xHeight, TextureFormat.RGBA32, false);

        //*** Make destination array
        int xLength = (int)xWidth * (int)xHeight;
        Color[] aColor = new Color[xLength];

        // Source pixels covered by one destination pixel on each axis; at 0.15 on 720x800 this is
        // 6.67 by 6.67.
        Vector2 vPixelSize = new Vector2(vSourceSize.x / xWidth, vSourceSize.y / xHeight);

        //*** Loop through destination pixels and process
        Vector2 vCenter = new Vector2();
        for (i = 0; i < xLength; i++) {

            //*** Figure out x&y
            float xX = (float)i % xWidth;
            float xY = Mathf.Floor((float)i / xWidth);

            //*** Calculate Center
            vCenter.x = (xX / xWidth) * vSourceSize.x;
            vCenter.y = (xY / xHeight) * vSourceSize.y;

            if (pFilterMode == ImageFilterMode.Nearest) {

                //*** Nearest neighbour
                vCenter.x = Mathf.Round(vCenter.x);
                vCenter.y = Mathf.Round(vCenter.y);

                //*** Calculate source index
                int xSourceIndex = (int)((vCenter.y * vSourceSize.x) + vCenter.x);

                //*** Copy Pixel
                aColor[i] = aSourceColor[xSourceIndex];
            } else if (pFilterMode == ImageFilterMode.Bilinear) {

                //*** Get Ratios
                float xRatioX = vCenter.x - Mathf.Floor(vCenter.x);
                float xRatioY = vCenter.y - Mathf.Floor(vCenter.y);

                //*** Get Pixel index's
                int xIndexTL = (int)((Mathf.Floor(vCenter.y) * vSourceSize.x) + Mathf.Floor(vCenter.x));
                int xIndexTR = (int)((Mathf.Floor(vCenter.y) * vSourceSize.x) + Mathf.Ceil(vCenter.x));
                int xIndexBL = (int)((Mathf.Ceil(vCenter.y) * vSourceSize.x) + Mathf.Floor(vCenter.x));
                int xIndexBR = (int)((Mathf.Ceil(vCenter.y) * vSourceSize.x) + Mathf.Ceil(vCenter.x));

                //*** Calculate Color
                aColor[i] = Color.Lerp(
                    Color.Lerp(aSourceColor[xIndexTL], aSourceColor[xIndexTR], xRatioX),
                    Color.Lerp(aSourceColor[xIndexBL], aSourceColor[xIndexBR], xRatioX),
                    xRatioY
                );
            } else if (pFilterMode == ImageFilterMode.Average) {

                //*** Calculate grid around point
                int xXFrom = (int)Mathf.Max(Mathf.Floor(vCenter.x - (vPixelSize.x * 0.5f)), 0);
                int xXTo = (int)Mathf.Min(Mathf.Ceil(vCenter.x + (vPixelSize.x * 0.5f)), vSourceSize.x);
                int xYFrom = (int)Mathf.Max(Mathf.Floor(vCenter.y - (vPixelSize.y * 0.5f)), 0);
                int xYTo = (int)Mathf.Min(Mathf.Ceil(vCenter.y + (vPixelSize.y * 0.5f)), vSourceSize.y);

                //*** Average color
                Color oColorTemp = new Color();
                float xGridCount = 0;
                for (int iy = xYFrom; iy < xYTo; iy++) {
                    for (int ix = xXFrom; ix < xXTo; ix++) {

                        //*** Get color (averaging)
                        oColorTemp += aSourceColor[(int)(((float)iy * vSourceSize.x) + ix)];

                        //*** Sum
                        xGridCount++;
                    }
                }
                aColor[i] = oColorTemp / (float)xGridCount;
            }
        }

        //*** Set Pixels
        oNewTex.SetPixels(aColor);
        oNewTex.Apply();

        //*** Return
        return oNewTex;
    }

    /// <summary>
    /// main is the in-game photo with the overlay; downloadable is the larger export capture and
    /// stays null when exports are off.
    /// </summary>
    public Texture2D main;
    public Texture2D downloadable;

    /// <summary>
    /// Optional one-shot camera from SetupCamera; CaptureImages prefers it and destroys it
    /// afterwards.
    /// </summary>
    Camera instancedCamera;

    /// <summary>
    /// Needs SetupCamera first, since instancedCamera is null otherwise.
    /// </summary>
    internal void OverrideCamPosition(Vector3 position, Quaternion rotation, int fieldOfView) {
        instancedCamera.transform.position = position;
        instancedCamera.transform.rotation = rotation;
        instancedCamera.fieldOfView = fieldOfView;
    }

    const string alphabet = "abcdefghijklmnopqrstuvwxyz";

    internal static void InitNewPhoto() {
        if (instance == null) {
            new GameObject().AddComponent<PhotoGenerator>().Init();
        }
        ManagerSingleton<InventoryManager>.I().photoGUID++;
        // Example: a photoGUID of 41 becomes 42 and gets a random letter appended, giving an id
        // such as 42k.
        uuidForCurrentImage = ManagerSingleton<InventoryManager>.I().photoGUID.ToString() + alphabet[UnityEngine.Random.Range(0, alphabet.Length)];
        // Clearing both makes the next CaptureImage make new textures instead of overwriting the
        // previous photo's.
        instance.main = null;
        instance.downloadable = null;
    }

    /// <summary>
    /// Keep and download both act on the static id and textures from the latest capture.
    /// </summary>
    public void ShowPhoto() {
        ManagerSingleton<UIManager>.I().GetPanel<UI_ShowPhoto>().Init(instance.main, 1);
        UI_ShowPhoto.instance.keepDelegate += KeepPhoto;
        UI_ShowPhoto.instance.downloadToPCDelegate += DownloadCurrentPhoto;
    }

    public void ShowPhotoAsLicense(OobletController oc) {
        ManagerSingleton<UIManager>.I().GetPanel<UI_ShowLicense>(null, 0, 112).Init(instance.main, 0, oc);
    }

    public static PhotoGenerator instance;

    /// <summary>
    /// Makes this the static instance; a later Init replaces it.
    /// </summary>
    internal PhotoGenerator Init() {
        instance = this;
        return this;
    }

    /// <summary>
    /// Copies the pose, field of view and ramp texture from referenceCamera; any exception from a
    /// missing ramp component is swallowed by the empty catch.
    /// </summary>
    internal void SetupCamera(GameObject prefab, Camera referenceCamera) {
        instancedCamera = Instantiate(prefab).GetComponent<Camera>();
        instancedCamera.transform.position = referenceCamera.transform.position;
        instancedCamera.transform.rotation = referenceCamera.transform.rotation;
        instancedCamera.fieldOfView = referenceCamera.fieldOfView;
        try {
            instancedCamera.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionRamp>().textureRamp = referenceCamera.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionRamp>().textureRamp;
        } catch {

        }
    }

    /// <summary>
    /// The single &amp; evaluates DownloadablePhotosEnabled every time; the export capture is taken
    /// only when it and incDownloadable are both true.
    /// </summary>
    public void CaptureImages(Camera cam, Texture2D overlay, bool incDownloadable = true) {
        Camera useCam = instancedCamera == null ? cam : instancedCamera;
        DataLibrary.Get().xrayMat.color = Color.black;
        this.main = CaptureImage(this.main, useCam, false, overlay);
        if (DownloadablePhotosEnabled() & incDownloadable) {
            this.downloadable = CaptureImage(this.downloadable, useCam, true, overlay);
        }

        // Once the instanced camera is dropped, later captures use the passed camera unless
        // SetupCamera runs again.
        if (instancedCamera != null) {
            Destroy(instancedCamera.gameObject);
            instancedCamera = null;
        }
    }

    /// <summary>
    /// Renders cam into a temporary render texture and reads the result into writeToThis or a new
    /// RGB24 texture. The main version is 720x800 with the correction curves off and the overlay
    /// merged on top. The saveable version is 1440x1600 with the curves on and no overlay. The
    /// camera target, the active render texture and the temporary texture are all released before
    /// returning.
    /// </summary>
    public Texture2D CaptureImage(Texture2D writeToThis, Camera cam, bool saveableVersion, Texture2D overlay) {
        var correctionCurvesOnCam = cam.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>();
        if (correctionCurvesOnCam != null) {
            correctionCurvesOnCam.enabled = saveableVersion;
        }

        int width = saveableVersion ? 1440 : PhotoBooth.photoWidth;
        int height = saveableVersion ? 1600 : PhotoBooth.photoHeight;

        RenderTexture renderTexture = RenderTexture.GetTemporary(width, height, 24);
        cam.targetTexture = renderTexture;

        Texture2D image = writeToThis == null ? new Texture2D(width, height, TextureFormat.RGB24, false) : writeToThis;
        cam.Render();
        // ReadPixels reads from the active render texture, so this must be set after Render and
        // before the read.
        RenderTexture.active = renderTexture;
        image.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        image.Apply();

        cam.targetTexture = null;
        // Only the in-game version gets the overlay merge, and is then read back into the same
        // image.
        if (!saveableVersion) {
            PlayerCreator.MergeTextureArray(new Texture2D[] { image, overlay }, ref renderTexture);
            image.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            image.Apply();
        }
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(renderTexture);
        return image;
    }
}
